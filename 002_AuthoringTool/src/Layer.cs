/*
 * Models one positioned, sized area of a program that plays a list of content files, and can be
 * written to XML or binary form. The constructor fills in defaults and a ContentFileManager bound
 * to this layer. Identity, equality and hashing all rest on Id, and play time is the sum of the
 * files' PlayTime.
 */
namespace AuthoringTool
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;

	[Serializable]
	[XmlRoot("Layer")]
	public class Layer : IIdentifiable
	{
		/// <summary>
		/// Not serialized, and binary deserialization skips the constructor and leaves this null,
		/// so GetContentFileManager rebuilds it on demand.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		private ContentFileManager _manager;

		[XmlAttribute("Id")]
		public long Id { get; set; }

		[XmlElement("PosX")]
		public decimal PosX { get; set; }

		[XmlElement("PosY")]
		public decimal PosY { get; set; }

		[XmlElement("Width")]
		public decimal Width { get; set; }

		[XmlElement("Height")]
		public decimal Height { get; set; }

		[XmlElement("Scalling")]
		public ContentScalling Scalling { get; set; }

		[XmlElement("ContentFiles")]
		public ContentFileCollection ContentFiles;

		public Layer()
		{
			PosX = 0;
			PosY = 0;
			Width = 300;
			Height = 300;
			Scalling = ContentScalling.KeepAspect;
			Id = -1;
			this.ContentFiles = new ContentFileCollection();
			this._manager = new ContentFileManager(this);
		}

		public ContentFileManager GetContentFileManager()
		{
			if (this._manager == null)
				this._manager = new ContentFileManager(this);

			return this._manager;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			if (Id == ((Layer)obj).Id)
				return true;

			return false;
		}

		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		public int GetTotalPlayTime()
		{
			return this.ContentFiles.Collection.Sum(cf => cf.PlayTime);
		}

		public void RemovedSourceFile(long sourceFileId)
		{
			// ToArray takes a snapshot of the matches, so Remove does not change the collection
			// while it is being enumerated.
			foreach (var cf in this.ContentFiles.Collection.Where(cf => cf.SourceFileID == sourceFileId).ToArray())
			{
				this.ContentFiles.Remove(cf.Id);
			}
		}
	}
}
