/*
 * Holds a program's layers, audio layer, resolution and layout, and derives play time and layer
 * sizes from them. Layers are reached through a fresh LayerManager on each call, which adds layers
 * by picking free ids. The multi-display constructor runs the parameterless one first, so the
 * collection is empty and the layer it adds gets id 1. Equality and hashing use Name, not Id.
 */
namespace AuthoringTool
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Xml.Serialization;

	[Serializable]
	[XmlRoot("Program")]
	public class Program : IIdentifiable, IDeepCopieable
	{
		public static readonly long InvalidID = -1;

		[XmlAttribute("Id")]
		public long Id { get; set; }

		[XmlElement("Name")]
		public string Name { get; set; }

		[XmlElement("Layers")]
		public LayerCollection Layers { get; set; }

		[XmlElement("AudioLayer")]
		public Layer AudioLayer { get; set; }

		[XmlElement("LastUpdated")]
		public DateTime LastUpdated { get; set; }

		[XmlElement("Resolution")]
		public ResolutionKey Resolution { get; set; }

		[XmlElement("Direction")]
		public LayoutDirection Direction { get; set; }

		[XmlElement("Type")]
		public ProgramType Type { get; set; }

		[XmlElement("MultiDisplayInfo")]
		public MultiDisplayInfo MultiDisplayInfo { get; set; }

		[XmlIgnore]
		public TimeSpan MaxPlayTime
		{
			get
			{
				int audioPlayTime = AudioLayer.GetTotalPlayTime();
				// Max over the nullable totals gives null when Layers is empty, and ?? turns that
				// into 0. The result is whichever runs longer, the audio layer or the longest
				// visual layer.
				int objPlayTime = this.Layers.Collection.Select(layer => layer?.GetTotalPlayTime()).Max() ?? 0;
				return audioPlayTime > objPlayTime ? TimeSpan.FromSeconds(audioPlayTime) : TimeSpan.FromSeconds(objPlayTime);
			}
		}

		public Program(string name)
			: this()
		{
			this.Name = name;
		}

		public Program(string name, MultiDisplayInfo info) : this()
		{
			this.Name = name;
			this.Type = ProgramType.MultiDisplay;
			this.MultiDisplayInfo = info;
			this.CreateMultiDisplayLayer();
		}

		public Program()
		{
			this.Id = InvalidID;
			this.Name = string.Empty;
			Layers = new LayerCollection();
			AudioLayer = new Layer();
			// The audio layer takes id 255, above the 1 to 8 range used by visual layers.
			AudioLayer.Id = LayerManager.AUDIOLAYER_ID;
			LastUpdated = DateTime.Now;
			Resolution = ResolutionKey.FullHD;
			Direction = LayoutDirection.Horizontal;
			Type = ProgramType.SingleLayer;
			this.MultiDisplayInfo = null;
		}

		public void InitializeSingleLayer()
		{
			if (this.Type != ProgramType.SingleLayer)
				return;
			// A layer is added only when the collection is empty; it then gets id 1, which the
			// lookup below fetches.
			if (Layers.Count == 0)
				GetLayerManager().AddNewLayer();

			var layer = GetLayerManager().GetLayer(1);
			if (layer != null)
			{
				layer.PosX = 0;
				layer.PosY = 0;
				var res = Define.ResolutionList[Resolution];
				// Width and height swap for vertical direction: with a 1920 by 1080 entry, a
				// vertical program gets a 1080 by 1920 layer.
				var vsize = Direction == LayoutDirection.Horizontal ? res.Size.Width : res.Size.Height;
				var hsize = Direction == LayoutDirection.Horizontal ? res.Size.Height : res.Size.Width;
				layer.Width = (decimal)vsize;
				layer.Height = (decimal)hsize;
			}
		}

		private void CreateMultiDisplayLayer()
		{
			GetLayerManager().AddNewLayer();
			var layer = GetLayerManager().GetLayer(1);
			layer.PosX = 0;
			layer.PosY = 0;
			var res = Define.ResolutionList[this.MultiDisplayInfo.MonitorResolution];
			var vsize = this.MultiDisplayInfo.MonitorDirection == LayoutDirection.Horizontal ? res.Size.Width : res.Size.Height;
			var hsize = this.MultiDisplayInfo.MonitorDirection == LayoutDirection.Horizontal ? res.Size.Height : res.Size.Width;
			// The layer spans the whole grid, so 3 columns by 2 rows of 1920 by 1080 monitors give
			// 5760 by 2160.
			layer.Width = (decimal)vsize * this.MultiDisplayInfo.Columns;
			layer.Height = (decimal)hsize * this.MultiDisplayInfo.Rows;
		}

		public LayerManager GetLayerManager()
		{
			// A new manager on each call costs little and stays current, since it reads layers
			// through this program.
			return new LayerManager(this);
		}

		public bool CheckUsingSourceFile(SourceFile sf)
		{
			var contents = this.AudioLayer.ContentFiles.Collection;

			// The audio layer is checked first, then the content files of every visual layer.
			if (contents.Where(cf => cf.SourceFileID == sf.Id).Any())
				return true;

			var withinLayers = 
				from ly in this.Layers.Collection
				let cfs = ly.ContentFiles.Collection
				from cf in cfs
				where cf.SourceFileID == sf.Id
				select sf;

			if (withinLayers.Any())
				return true;

			return false;
		}

		public void AfterSourceFileRemoved(long sourceFileId)
		{
			this.AudioLayer.RemovedSourceFile(sourceFileId);

			foreach (var layer in this.Layers)
			{
				layer.RemovedSourceFile(sourceFileId);
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is Program && string.Compare(this.Name, ((Program)obj).Name) == 0)
				return true;
			return false;
		}

		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}
	}
}
