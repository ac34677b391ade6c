/*
 * Serializes the auto-incrementing program store to XML, writing NextId as an attribute and each
 * program as a Program element.
 */
namespace AuthoringTool
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	[Serializable]
	[XmlRoot]
	public class ProgramCollection : AutoIncrementCollection<Program>
	{
		[XmlAttribute]
		public override long NextId { get; set; }
		[XmlElement("Program")]
		public override KeyedCollection<long, Program> Collection { get; set; }
	}
}
