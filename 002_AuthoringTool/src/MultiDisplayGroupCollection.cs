/*
 * Holds multi-display groups for XML serialization, storing the next id as an attribute and each
 * group as a MultiDisplayGroup element.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace AuthoringTool
{
	[Serializable]
	[XmlRoot]
	public class MultiDisplayGroupCollection : AutoIncrementCollection<MultiDisplayGroup>
	{
		[XmlAttribute]
		public override long NextId { get; set; }

		[XmlElement("MultiDisplayGroup")]
		public override KeyedCollection<long, MultiDisplayGroup> Collection { get; set; }

		public MultiDisplayGroupCollection() : base()
		{
		}
	}
}
