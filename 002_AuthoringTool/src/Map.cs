namespace AuthoringTool {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Xml.Serialization;

    using Garlatix;
    using Garlatix.Renrenia;

    /// <summary>
    /// Map (지도)에 대한 정의.
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class Map : IIdentifiable
    {
        #region - Properties -

        /// <summary>
        /// 지도 고유 번호.
        /// </summary>
        [XmlAttribute("Id")]
        public long Id { get; set; }

        /// <summary>
        /// 지도 이름. 파일 이름을 추천.
        /// </summary>
        [XmlElement]
        public string Name { get; set; }

        /// <summary>
        /// 이미지 파일 경로.
        /// </summary>
        [XmlElement]
        public string FilePath { get; set; }

        /// <summary>
        /// 장비(디바이스) 목록.
        /// </summary>
        [XmlArray]
        public List<MapDevice> DeviceList { get; set; }

        #endregion

        #region - Initializing -

        /// <summary>
        /// <see cref="Map"/> 객체를 초기화합니다.
        /// </summary>
        public Map() {
            // Id -1 marks a map that has not yet been given an id by its collection.
            this.Id = -1L;
            this.Name = string.Empty;
            this.FilePath = string.Empty;

            // The constructor always creates the list, so DeviceList is never null unless it is
            // reassigned.
            this.DeviceList = new List<MapDevice>();
        }

        #endregion

        #region - Device Collection -

        /// <summary>
        /// 지도에 장비(디바이스)를 추가합니다.
        /// </summary>
        /// <param name="device">장비 정보.</param>
        /// <param name="location">지도 내 위치 좌표 (0.0 ~ 1.0).</param>
        /// <returns>추가 여부.</returns>
        public bool AddDevice(Device device, Point location) {
            // A device already on the map, matched by DeviceId, is refused instead of being added
            // a second time.
            if( this.DeviceList.Where(d => d.DeviceId == device.Id).Any() )
                return false;

            this.DeviceList.Add(new MapDevice(device, location));

            return true;
        }

        /// <summary>
        /// 지도에 장비(디바이스)를 추가합니다.
        /// </summary>
        /// <param name="mapDevice">맵 장비 정보.</param>
        /// <returns>추가 여부.</returns>
        public bool AddDevice(MapDevice mapDevice) {
            // Duplicates are matched by DeviceId alone, so a MapDevice with a different location
            // but the same id is still refused.
            if (this.DeviceList.Where(d => d.DeviceId == mapDevice.DeviceId).Any())
                return false;

            this.DeviceList.Add(mapDevice);

            return true;
        }

        /// <summary>
        /// 지도에서 디바이스를 제거합니다.
        /// </summary>
        /// <param name="device">제거할 맵 장비 정보.</param>
        public void RemoveDevice(MapDevice device) {
            // Matching is by DeviceId, so the entry removed may be a different instance than the
            // one passed in.
            var removeQuery = this.DeviceList.Where(d => d.DeviceId == device.DeviceId);
            if( removeQuery.Any() ) {
                // Only the first match is removed; because AddDevice refuses duplicates, there is
                // at most one.
                this.DeviceList.Remove(removeQuery.FirstOrDefault());
            }
        }

        /// <summary>
        /// 지도에서 디바이스를 제거합니다.
        /// </summary>
        /// <param name="device">제거할 장비 정보.</param>
        public void RemoveDevice(Device device) {
            var removeQuery = this.DeviceList.Where(d => d.DeviceId == device.Id);
            if (removeQuery.Any()) {
                this.DeviceList.Remove(removeQuery.FirstOrDefault());
            }
        }

        /// <summary>
        /// 지도에서 디바이스를 제거합니다.
        /// </summary>
        /// <param name="devices">제거할 맵 장비 목록.</param>
        public void RemoveDeivces(MapDevice[] devices) {
            // Devices that are not on the map are skipped silently.
            foreach (var device in devices) {
                var removeQuery = this.DeviceList.Where(d => d.DeviceId == device.DeviceId);
                if (removeQuery.Any()) {
                    this.DeviceList.Remove(removeQuery.FirstOrDefault());
                }
            }
        }

        #endregion
    }
}
