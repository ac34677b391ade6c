/*
 * Keeps one exclusive, expiring lock per device address in a single shared instance obtained
 * through GetManager. A caller takes the lock with TryGetLock before working with a device and
 * frees it with ReleaseLock. An expired entry is not cleared by a timer; the next TryGetLock for
 * that address finds it and replaces it. The same lock object guards both operations on the map.
 */
using System;
using System.Collections.Generic;

namespace Garlatix.AuthoringService.Schedule
{
    /// <summary>
    /// 端末ごとのロック状態（単独実行）を管理する
    /// </summary>
    public class DeviceLockManager
    {
        private static DeviceLockManager _instance;

        /// <summary>
        /// Maps each device address to the time its lock expires. An address that is present but
        /// past its expiry counts as free.
        /// </summary>
        Dictionary<String, DateTime> _lockList;
        private object _lockObj;

        private DeviceLockManager()
        {
            _lockObj = new Object();
            _lockList = new Dictionary<string, DateTime>();
        }

        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        /// <returns></returns>
        public static DeviceLockManager GetManager()
        {
            if (_instance == null)
            {
                _instance = new DeviceLockManager();
            }
            return _instance;
        }

        /// <summary>
        /// ロック状態にする
        /// </summary>
        /// <param name="deviceAddress">端末アドレス</param>
        /// <param name="lifeTime">ロック有効期限[s]</param>
        /// <returns></returns>
        public Boolean TryGetLock(String deviceAddress, int lifeTime)
        {
            lock (_lockObj)
            {
                if (_lockList.ContainsKey(deviceAddress))
                {
                    // A lock taken at time t with lifeTime 30 makes this return false until t+30s;
                    // after that the old entry is removed and a new one is taken. A null address
                    // throws from ContainsKey.
                    if (_lockList[deviceAddress].CompareTo(DateTime.Now) > 0)
                        return false;
                    else
                        _lockList.Remove(deviceAddress);
                }
                // A lifeTime of zero or less gives an expiry of DateTime.MaxValue, so the lock
                // holds until ReleaseLock is called.
                var end = (lifeTime > 0) ? DateTime.Now.AddSeconds(lifeTime) : DateTime.MaxValue;

                _lockList.Add(deviceAddress, end);
            }
            return true;
        }

        /// <summary>
        /// ロックを解除する
        /// </summary>
        /// <param name="deviceAddress">端末アドレス</param>
        public void ReleaseLock(String deviceAddress)
        {
            // Removes the entry whether or not it has expired and without checking who took it. An
            // unknown address does nothing.
            lock (_lockObj)
            {
                if (_lockList.ContainsKey(deviceAddress))
                {
                    _lockList.Remove(deviceAddress);
                }
            }
        }
    }
}
