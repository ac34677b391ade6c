/*
 * Holds the fixed layout templates for program windows. Each template is a key plus an array of
 * layer rectangles given as fractions of the window, and the templates are kept in one dictionary
 * per direction. GetDictionary picks the horizontal or the vertical set. A template's preview
 * image is found by joining GetDirectoryName, which chooses an HD or SD folder with an _H or _V
 * suffix, with GetTemplateFileName for that template's key.
 */
namespace AuthoringTool
{
	// レイアウトテンプレートの実体データ
	// 画像のファイル名 : Layout[key].png
	// ディレクトリはH/Vで区別
	// 大きさのテンプレートはHD(Model.ResolutionがHD,4K,8K,2shot4K,480pのいずれか)/SD(それ以外)で区別
	public static class LayoutTemplateDefine 
	{

		/// <summary>
		/// Returns a WPF pack URI folder that ends in a slash, so the name from GetTemplateFileName
		/// can be appended directly. Example: Horizontal with FourK gives .../LayoutTemplate/HD_H/,
		/// and Vertical with any resolution not listed below gives .../SD_V/.
		/// </summary>
		public static string GetDirectoryName(LayoutDirection direction, ResolutionKey resolution)
		{
			string sizeDir = string.Empty;

			switch (resolution)
			{
				case ResolutionKey.HD:
				case ResolutionKey._2shot4K:
				case ResolutionKey.FourK:
				case ResolutionKey._8K:
				case ResolutionKey._480p:
					sizeDir = "HD";
					break;
				default:
					sizeDir = "SD";
					break;
			}

			// Any direction other than Horizontal goes to the vertical folder.
			switch (direction)
			{
				case LayoutDirection.Horizontal:
					sizeDir += "_H/";
					break;
				default:
					sizeDir += "_V/";
					break;
			}

			return "pack://application:,,,/Signcontrol;component/image/ProgramWindow/LayoutTemplate/" + sizeDir;
		}
		// ファイル名
		public static string GetTemplateFileName(int templateKey)
		{			
			// Key 3 gives Layout3.png; the key is not checked against either dictionary.
			return "Layout" + templateKey + ".png"; 
		}

		/// <summary>
		/// Layer values are x, y, width and height as ratios of the whole area. The horizontal set
		/// splits the main area with a 0.8/0.2 column, a 0.85/0.15 row, or both; for example
		/// Layout_H_4 gives a 0.8×0.85 main area, a 0.2×0.85 side strip at x=0.8 and a full-width
		/// bottom strip of height 0.15 at y=0.85.
		/// </summary>
		public static LayoutTemplate Layout_H_1 = new LayoutTemplate(1, new LayoutTemplateLayerInfo[]{
			new LayoutTemplateLayerInfo(0.0, 0.0, 1.0, 1.0), 
		});
		public static LayoutTemplate Layout_H_2 = new LayoutTemplate(2, new LayoutTemplateLayerInfo[]{
			new LayoutTemplateLayerInfo(0.0, 0.0, 0.8, 1.0), 
			new LayoutTemplateLayerInfo(0.8, 0.0, 0.2, 1.0)
		});
		public static LayoutTemplate Layout_H_3 = new LayoutTemplate(3, new LayoutTemplateLayerInfo[]{
			new LayoutTemplateLayerInfo(0.0, 0.0, 1.0, 0.85), 
			new LayoutTemplateLayerInfo(0.0, 0.85, 1.0, 0.15)
		});
		public static LayoutTemplate Layout_H_4 = new LayoutTemplate(4, new LayoutTemplateLayerInfo[]{
			new LayoutTemplateLayerInfo(0.0, 0.0, 0.8, 0.85), 
			new LayoutTemplateLayerInfo(0.8, 0.0, 0.2, 0.85),
			new LayoutTemplateLayerInfo(0.0, 0.85, 1.0, 0.15)
		});

		public static LayoutTemplate Layout_V_1 = new LayoutTemplate(1, new LayoutTemplateLayerInfo[]{
			new LayoutTemplateLayerInfo(0.0, 0.0, 1.0, 1.0), 
		});
		public static LayoutTemplate Layout_V_2 = new LayoutTemplate(2, new LayoutTemplateLayerInfo[]{
			new LayoutTemplateLayerInfo(0.0, 0.0, 1.0, 0.9), 
			new LayoutTemplateLayerInfo(0.0, 0.9, 1.0, 0.1)
		});
		/// <summary>
		/// The three rows start at 0.0, 0.33 and 0.66, and the last row is 0.34 high so the heights
		/// add up to 1.0.
		/// </summary>
		public static LayoutTemplate Layout_V_3 = new LayoutTemplate(3, new LayoutTemplateLayerInfo[]{
			new LayoutTemplateLayerInfo(0.0, 0.0, 1.0, 0.33), 
			new LayoutTemplateLayerInfo(0.0, 0.33, 1.0, 0.33), 
			new LayoutTemplateLayerInfo(0.0, 0.66, 1.0, 0.34)
		});
		/// <summary>
		/// A top band of height 0.33 and a lower area of height 0.67 that starts where the first
		/// band ends.
		/// </summary>
		public static LayoutTemplate Layout_V_4 = new LayoutTemplate(4, new LayoutTemplateLayerInfo[]{
			new LayoutTemplateLayerInfo(0.0, 0.0, 1.0, 0.33), 
			new LayoutTemplateLayerInfo(0.0, 0.33, 1.0, 0.67)
		});

		/// <summary>
		/// Entries are keyed by each template's Key, the same number used in the image file names.
		/// The static fields above are initialized first because they come earlier in the file.
		/// Reassigning one of those public fields later does not change the entries already stored
		/// here.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<int, LayoutTemplate> HorizontalLayouts = new System.Collections.Generic.Dictionary<int, LayoutTemplate>
		{
			{ Layout_H_1.Key, Layout_H_1 },
			{ Layout_H_2.Key, Layout_H_2 },
			{ Layout_H_3.Key, Layout_H_3 },
			{ Layout_H_4.Key, Layout_H_4 },
		};

		public static readonly System.Collections.Generic.Dictionary<int, LayoutTemplate> VerticalLayouts = new System.Collections.Generic.Dictionary<int, LayoutTemplate>
		{
			{ Layout_V_1.Key, Layout_V_1 },
			{ Layout_V_2.Key, Layout_V_2 },
			{ Layout_V_3.Key, Layout_V_3 },
			{ Layout_V_4.Key, Layout_V_4 },
		};

		/// <summary>
		/// Anything other than Horizontal returns the vertical set, matching the folder choice in
		/// GetDirectoryName. The returned dictionary is the shared static instance, so a change
		/// made by one caller is seen by every caller.
		/// </summary>
		public static System.Collections.Generic.Dictionary<int, LayoutTemplate> GetDictionary(LayoutDirection direction)
		{
			if (direction == LayoutDirection.Horizontal)
			{ return HorizontalLayouts; }
			return VerticalLayouts;
		}
	}

	/// <summary>
	/// Pairs a template key with its layer rectangles; the array is stored as passed, not copied.
	/// </summary>
	public class LayoutTemplate
	{
		public int Key { get; private set; }
		public LayoutTemplateLayerInfo[] LayerInfoList { get; private set; }

		public LayoutTemplate(int key, LayoutTemplateLayerInfo[] infoArray)
		{
			this.Key = key;
			LayerInfoList = infoArray;			
		}
	}

	/// <summary>
	/// One layer rectangle, with position and size as fractions of the template area rather than
	/// pixels; the values are not range-checked.
	/// </summary>
	public class LayoutTemplateLayerInfo
	{
		public double XPosRatio { get; private set; }
		public double YPosRatio { get; private set; }
		public double WidthRatio { get; private set; }
		public double HeightRatio { get; private set; }

		public LayoutTemplateLayerInfo(double x, double y, double width, double height)
		{
			XPosRatio = x;
			YPosRatio = y;
			WidthRatio = width;
			HeightRatio = height;
		}
	}


}
