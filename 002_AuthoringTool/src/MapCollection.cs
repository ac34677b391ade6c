namespace AuthoringTool
{
    using System;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    using Garlatix.Renrenia;

    /// <summary>
    /// <see cref="AutoIncrementCollection{T}"/> 에서 파생된 <see cref="Map"/> 집합.
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class MapCollection : AutoIncrementCollection<Map>
    {
        #region - Properties -

        /// <summary>
        /// 다음에 사용할 고유 번호.
        /// </summary>
        [XmlAttribute]
        public override long NextId { get; set; }

        /// <summary>
        /// 지도 집합.
        /// </summary>
        [XmlElement("Map")]
        public override KeyedCollection<long, Map> Collection { get; set; }

        #endregion
    }
}
