/*
 * Fixes the item type to ContentFile and writes the id counter as an XML attribute and each item
 * as a ContentFile element.
 */
using System;

using System.Xml.Serialization;

namespace AuthoringTool
{
    [Serializable]
    [XmlRoot]
    public class ContentFileCollection : AutoIncrementCollection<ContentFile>
    {
        [XmlAttribute]
        public override long NextId { get; set; }

        [XmlElement("ContentFile")]
        public override System.Collections.ObjectModel.KeyedCollection<long, ContentFile> Collection { get; set; }
    }
}
