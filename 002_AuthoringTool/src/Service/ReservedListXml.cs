using System.Collections.Generic;
using System.Xml.Serialization;

namespace AuthoringTool.Service
{
	[XmlRoot("ReservedList")]
	public class ReservedListXml
	{
		[XmlArray, XmlArrayItem("Job")]
		public List<ReservedJobTag> JobList
		{
			// No initializer, so JobList can be null when the XML has no JobList element.
			get;
			set;
		}
	}
}
