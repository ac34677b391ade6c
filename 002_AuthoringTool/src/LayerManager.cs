/*
 * Gives a program a view of its layers, reading Layers and AudioLayer through the program on every
 * access, so it holds no copy of its own.
 */
namespace AuthoringTool
{
	using System.Collections.Generic;
	using System.Linq;

	public class LayerManager
	{
		public const int LAYER_MAX = 8;
		public const int LOWEST_PRIORITY = 1;
		public const int AUDIOLAYER_ID = 255;

		Program _program;

		LayerCollection Layers => this._program.Layers;

		Layer AudioLayer => this._program.AudioLayer;

		public LayerManager(Program program)
		{
			this._program = program;
		}

		private void AfterAddLayer()
		{
		}

		public IEnumerable<Layer> GetAllLayers()
		{
			return _program.Layers.Collection.ToList();
		}

		public Layer GetLayer(long id)
		{
			// The audio layer lives outside Layers, so its id is checked first.
			if (id == AudioLayer.Id)
				return AudioLayer;
			if (!Layers.Contains(id))
				return null;
			return Layers[id];
		}

		public Layer GetAudioLayer()
		{
			return AudioLayer;
		}

		public int IndexOf(long id)
		{
			Layer layer = GetLayer(id);
			if (layer == null)
				return -1;
			return Layers.IndexOf(layer);
		}

		public long AddNewLayer()
		{
			long newid = 0;
			// Takes the lowest free id from 1 to 8. With layers 1, 2 and 4 present the new layer
			// gets 3; with all eight taken, 0 is returned and nothing is added.
			for (int i = LOWEST_PRIORITY; i <= LAYER_MAX; i++)
			{
				if (!Layers.Contains(i))
				{
					newid = i;
					break;
				}
			}

			if (newid > 0)
			{
				Layer layer = new Layer();
				layer.Id = newid;
				Layers.Add(layer);
			}

			return newid;
		}

		public bool RemoveLayer(long id)
		{
			Layer layer = GetLayer(id);
			if (layer == null)
				return false;

			Layers.Remove(id);
			return true;
		}
	}
}
