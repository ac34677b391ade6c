using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace AuthoringTool
{
    /// <summary>
    /// Selector Setting 정보를 가지는 집합.
    /// </summary>
    [Serializable, XmlRoot]
    public class SelectorSettingCollection : AutoIncrementCollection<SelectorSetting>
    {
        /// <summary>
        /// 시스템에서 할당된 유일한 값
        /// </summary>
        [XmlAttribute]
        public override Int64 NextId { get; set; }

        /// <summary>
        /// 설정 목록.
        /// </summary>
        [XmlElement("SelectorSettings")]
        public override KeyedCollection<Int64, SelectorSetting> Collection { get; set; }

        /// <summary>
        /// The overrides above only attach XML attribute and element names. XmlSerializer needs
        /// this parameterless constructor.
        /// </summary>
        public SelectorSettingCollection()
            : base()
        {
        }
    }
}
