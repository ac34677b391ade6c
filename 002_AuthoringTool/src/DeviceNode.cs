using System;

namespace AuthoringTool
{
    /// <summary>
    /// DeviceNode情報
    /// </summary>
    public class DeviceNode
    {
        /// <summary>
        /// 装置機種名
        /// </summary>
        public string ModelName { get; private set; }
        /// <summary>
        /// 装置ホスト名
        /// </summary>
        public string HostName { get; private set; }
        /// <summary>
        /// DeviceAPIバージョン
        /// </summary>
        public string Version { get; private set; }
        /// <summary>
        /// MACアドレス
        /// </summary>
        public string EthernetAddress { get; private set; }
        /// <summary>
        /// IPアドレス
        /// </summary>
        public string IPAddress { get; private set; }
        /// <summary>
        /// 機種別ファームバージョン
        /// </summary>
        public string FirmVersion { get; private set; }
        /// <summary>
        /// ストレージ初期化が可能かどうか
        /// </summary>
        public bool CanInitStorage
        {
            get
            {
                // True only when the version is at least 1.1; e.g. "1.1" and "2.0"
                // are true, while "1.0" and "0.5" are false.
                return this._majorVersion > 1 || (this._majorVersion == 1 && this._minorVersion >= 1);
            }
        }

        /// <summary>
        /// メジャーバージョン
        /// </summary>
        private int _majorVersion = 0;
        /// <summary>
        /// マイナーバージョン
        /// </summary>
        private int _minorVersion = 0;

        /// <summary>
        /// 引数でインスタンスを生成するコンストラクタ
        /// </summary>
        /// <param name="modelName">装置名</param>
        /// <param name="hostName">ホスト名</param>
        /// <param name="version">バージョン</param>
        /// <param name="etherAddress">MACアドレス</param>
        /// <param name="ipAddress">IPアドレス情報</param>
        /// <param name="firmVersion">ファームバージョン</param>
        public DeviceNode(string modelName, string hostName, string version, string etherAddress, string ipAddress, string firmVersion)
        {
            this.ModelName = modelName;
            this.HostName = hostName;
            this.Version = version;
            this.EthernetAddress = etherAddress;
            this.IPAddress = ipAddress;
            this.FirmVersion = firmVersion;

            // メジャーバージョンとマイナーバージョンの数値変換
            if (!string.IsNullOrEmpty(version))
            {
                var ver_01_03 = version.Split(new char[] { '.' });
                // Only a "major.minor" string is parsed; "1.2.3" or a plain "2" leaves both
                // versions at 0, so storage init is unavailable.
                if (ver_01_03.Length == 2)
                {
                    // A failed parse sets the value to 0, which also disables storage init.
                    Int32.TryParse(ver_01_03[0], out this._majorVersion);
                    Int32.TryParse(ver_01_03[1], out this._minorVersion);
                }
            }
        }
    }
}
