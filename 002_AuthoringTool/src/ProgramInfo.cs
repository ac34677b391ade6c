/*
 * Describes a grid of monitors for multi-display programs and computes the pixel size of the layer
 * that spans it. MultiDisplayInfo is the form that Program stores; MultiDisplayLayout carries the
 * same grid shape under different property names.
 */
namespace AuthoringTool
{
	using System;
	using System.Windows;

	[Serializable]
	public class MultiDisplayInfo
	{
		public int Rows { get; set; }

		public int Columns { get; set; }

		public LayoutDirection MonitorDirection { get; set; }

		public ResolutionKey MonitorResolution { get; set; }

		public MultiDisplayInfo(int rows, int columns)
		{
			this.Rows = rows;
			this.Columns = columns;
			this.MonitorResolution = ResolutionKey.FullHD;
			this.MonitorDirection = LayoutDirection.Horizontal;
		}

		public MultiDisplayInfo()
		{
			// Zero rows and columns make GetLayerSize return an empty size until real values are
			// set.
			this.Rows = 0;
			this.Columns = 0;
			this.MonitorResolution = ResolutionKey.FullHD;
			this.MonitorDirection = LayoutDirection.Horizontal;
		}

		public Size GetLayerSize()
		{
			var m_winSize = Define.ResolutionList[this.MonitorResolution].Size;
			// A vertical monitor swaps width and height, so 2 rows by 2 columns of vertical 1920
			// by 1080 monitors give 2160 by 3840.
			var pwidth = this.MonitorDirection == LayoutDirection.Horizontal ? m_winSize.Width : m_winSize.Height;
			var pheight = this.MonitorDirection == LayoutDirection.Horizontal ? m_winSize.Height : m_winSize.Width;

			pwidth *= this.Columns;
			pheight *= this.Rows;
			return new Size(pwidth, pheight);
		}

		public static bool Compare(MultiDisplayInfo info1, MultiDisplayInfo info2)
		{
			if (info1 == null && info2 == null)
				return true;
			// Exactly one null means unequal, while two nulls count as equal.
			if ((info1 != null && info2 == null) || (info1 == null && info2 != null))
				return false;

			return (info1.Rows == info2.Rows &&
				info1.Columns == info2.Columns &&
				info1.MonitorResolution == info2.MonitorResolution &&
				info1.MonitorDirection == info2.MonitorDirection);
		}
	}

	[Serializable]
	[System.Xml.Serialization.XmlRoot]
	public class MultiDisplayLayout
	{
		public int RowCount { get; set; }
		public int ColumnCount { get; set; }
		public ResolutionKey Resolution { get; set; }
		public LayoutDirection Direction { get; set; }

		public MultiDisplayLayout(int rowCount, int columnCount)
		{
			// Resolution and Direction stay at their enum default values here, unlike in the
			// parameterless constructor.
			RowCount = rowCount;
			ColumnCount = columnCount;
		}

		public MultiDisplayLayout()
		{
			RowCount = 1;
			ColumnCount = 1;
			Resolution = ResolutionKey.FullHD;
			Direction = LayoutDirection.Horizontal;
		}
	}
}
