/*
 * Holds the application's shared constants and lookup tables, along with small helpers that read
 * them. Extension methods test a ProgramType's display and layer bits through masks, other helpers
 * compare multi-display row, column, resolution and direction values, and one turns a
 * ValidCheckResult into a formatted message. Define pairs fixed screen sizes with ResolutionKey
 * values and converts between the two. It also maps repeat-setting ids to brushes, and maps enum
 * values or labels to resource strings and numbers for UI choices. Static fields initialise in
 * textual order, so each dictionary built from other fields relies on those fields appearing above
 * it.
 */
using Garlatix.Renrenia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using AuthoringTool.Properties;
using AuthoringTool;

namespace AuthoringTool
{
	/// <summary>
	/// Each test masks out one bit group first, so display and layer flags are judged
	/// independently. A value whose display bits equal neither SingleDisplay nor MultiDisplay makes
	/// both display tests return false, and the same holds for the layer pair.
	/// </summary>
	public static class ProgramTypeHelper
	{
		public static bool IsSingleDisplay(this ProgramType type)
		{
			return (type & ProgramType.DisplayMask) == ProgramType.SingleDisplay;
		}

		public static bool IsMultiDisplay(this ProgramType type)
		{
			return (type & ProgramType.DisplayMask) == ProgramType.MultiDisplay;
		}

		public static bool IsSingleLayer(this ProgramType type)
		{
			return (type & ProgramType.LayerMask) == ProgramType.SingleLayer;
		}

		public static bool IsMultiLayer(this ProgramType type)
		{
			return (type & ProgramType.LayerMask) == ProgramType.MultiLayer;
		}
	}

	public static class ProgramMultiInfoHelper
	{
		/// <summary>
		/// Compares only the grid shape. Two layouts with equal rows and columns but a different
		/// resolution or direction still count as the same here.
		/// </summary>
		public static bool IsSameRowColumn(MultiDisplayInfo multiDisplayInfo1, MultiDisplayInfo multiDisplayInfo2)
		{
			return multiDisplayInfo1.Rows == multiDisplayInfo2.Rows && multiDisplayInfo1.Columns == multiDisplayInfo2.Columns;
		}

		/// <summary>
		/// MultiDisplayLayout names its fields RowCount and ColumnCount, so this overload compares
		/// them against Rows and Columns.
		/// </summary>
		public static bool IsSameRowColumn(MultiDisplayInfo multiDisplayInfo1, MultiDisplayLayout multiDisplayLayout2)
		{
			return multiDisplayInfo1.Rows == multiDisplayLayout2.RowCount && multiDisplayInfo1.Columns == multiDisplayLayout2.ColumnCount;
		}

		/// <summary>
		/// Stricter than IsSameRowColumn: the monitor resolution and direction must also be equal
		/// under their == operators.
		/// </summary>
		public static bool IsSameLayout(MultiDisplayInfo multiDisplayInfo1, MultiDisplayInfo multiDisplayInfo2)
		{
			return multiDisplayInfo1.Rows == multiDisplayInfo2.Rows && multiDisplayInfo1.Columns == multiDisplayInfo2.Columns
				&& multiDisplayInfo1.MonitorResolution == multiDisplayInfo2.MonitorResolution && multiDisplayInfo1.MonitorDirection == multiDisplayInfo2.MonitorDirection;
		}

		public static bool IsSameLayout(MultiDisplayInfo multiDisplayInfo1, MultiDisplayLayout multiDisplayLayout2)
		{
			return multiDisplayInfo1.Rows == multiDisplayLayout2.RowCount && multiDisplayInfo1.Columns == multiDisplayLayout2.ColumnCount
				&& multiDisplayInfo1.MonitorResolution == multiDisplayLayout2.Resolution && multiDisplayInfo1.MonitorDirection == multiDisplayLayout2.Direction;
		}

	}

	public static class ValidCheckResultHelper
	{
		/// <summary>
		/// Inserts name into the resource message for the failing check. Any result not listed
		/// yields null, so callers can read a null return as nothing to report.
		/// </summary>
		public static string GetValidCheckResultMessage(ValidCheckResult result,string name)
		{
			switch (result)
			{
				case ValidCheckResult.NoProgram:
					return string.Format(Resources.Msg_Prepare_NoProgram, name);
				case ValidCheckResult.NoContent:
					return string.Format(Resources.Msg_Prepare_NoContent, name);
				case ValidCheckResult.NotExistSource:
					return string.Format(Resources.Msg_Prepare_LostSourceFile, name);
				case ValidCheckResult.InvalidSource:
					return string.Format(Resources.Msg_Prepare_InvalidSourceFile, name);
				case ValidCheckResult.InvalidHtmlSubItem:
					return string.Format(Resources.Msg_InvalidHtmlSubItem, name);
				default:
					//OK
					return null;
			}
		}
	}


	/// <summary>
	/// アプリケーションの固定値定義クラス
	/// </summary>
	public static class Define
	{
		/// <summary>
		/// デフォルト音量
		/// </summary>
		public static double DefaultVolume = 0.01;

		/// <summary>
		/// 名前の最大文字数
		/// </summary>
		public static int MaxNameLength = Properties.Settings.Default.Max_Name_Len;

		/// <summary>
		/// Layerの最大数
		/// </summary>
		public static int MaxLayerNum = 8;

		/// <summary>
		/// プログラムの最大再生時間
		/// </summary>
		public static int MaxProgramPlayTime = 24 * 60 * 60;	//一日

		/// <summary>
		/// 最小モニタ数
		/// </summary>
		public static int MultiDisplay_MinMonitorNum = 2;

		/// <summary>
		/// 最大モニタ数
		/// </summary>
		public static int MultiDisplay_MaxMonitorNum = 9;

		/// <summary>
		/// Declared before MutiDisplay_LayoutList because static initialisers run top to bottom. If
		/// these were moved below the list, it would store nulls.
		/// </summary>
		public static MultiDisplayInfo MD_2x2 = new MultiDisplayInfo(2, 2);
		public static MultiDisplayInfo MD_3x3 = new MultiDisplayInfo(3, 3);

		/// <summary>
		/// Keyed by the localised label, so a lookup by label depends on the current resource
		/// strings.
		/// </summary>
		public static readonly Dictionary<string, MultiDisplayInfo> MutiDisplay_LayoutList = new Dictionary<string,MultiDisplayInfo>()
		{
			{Resources.MultiDisplay_2x2, MD_2x2},
			{Resources.MultiDisplay_3x3, MD_3x3}
		};

		/// <summary>
		/// The leading zero in Display_Unknown's 0720 is an ordinary decimal literal in C#, giving
		/// 1920 by 720. The two base sizes copy the Display_4K and Display_XGA values, so they too
		/// must stay below those fields.
		/// </summary>
		public static Size Resolution_Limit  = new Size(4096, 2304);
		public static Size Display_4K        = new Size(3840, 2160);
		public static Size Display_FullHD    = new Size(1920, 1080);
		public static Size Display_Unknown   = new Size(1920, 0720);
		public static Size Display_720P      = new Size(1280, 720);
		public static Size Display_XGA       = new Size(1024, 768);
		public static Size Display_SVGA      = new Size( 800, 600);
		public static Size Display_480P      = new Size( 720, 480);
		public static Size Display_VGA       = new Size( 640, 480);
		public static Size Display_BaseHDTV  = Display_4K;
		public static Size Display_BaseSDTV  = Display_XGA;

		/// <summary>
		/// Only these four keys have a size here; XGA, SVGA, VGA, SP and Invalid do not, and
		/// GetResolutionKey and GetResolution both depend on that.
		/// </summary>
		public static readonly Dictionary<ResolutionKey, LayoutResolution> ResolutionList = new Dictionary<ResolutionKey, LayoutResolution>()
		{
			{ResolutionKey.FourK,     new LayoutResolution(Display_4K)},
			{ResolutionKey.FullHD,    new LayoutResolution(Display_FullHD)},
			{ResolutionKey._720p,     new LayoutResolution(Display_720P)},
			{ResolutionKey._480p,     new LayoutResolution(Display_480P)}
		};

		/// <summary>
		/// The same entries as ResolutionList without FourK.
		/// </summary>
		public static readonly Dictionary<ResolutionKey, LayoutResolution> MultiLayerResolutionList = new Dictionary<ResolutionKey, LayoutResolution>()
		{
			{ResolutionKey.FullHD,    new LayoutResolution(Display_FullHD)},
			{ResolutionKey._720p,     new LayoutResolution(Display_720P)},
			{ResolutionKey._480p,     new LayoutResolution(Display_480P)}
		};

		/// <summary>
		/// Searches only ResolutionList's values, so only its four sizes can match. 1920 by 1080
		/// returns FullHD when the built LayoutResolution equals the stored one, while 1024 by 768
		/// returns Invalid even though XGA exists as a key. The decimals are cast to double before
		/// the comparison.
		/// </summary>
		public static ResolutionKey GetResolutionKey(decimal width,decimal height)
		{
			LayoutResolution resolution = new LayoutResolution(new Size((double)width, (double)height));			
			if(ResolutionList.ContainsValue(resolution))
			{
				return ResolutionList.First(kv => kv.Value.Equals(resolution)).Key;
			}

			return ResolutionKey.Invalid;

		}

		/// <summary>
		/// Keys without an entry, such as XGA or Invalid, fall back to 1920 by 1080 instead of
		/// failing.
		/// </summary>
		public static Size GetResolution(ResolutionKey key)
		{
			if(ResolutionList.ContainsKey(key))
				return ResolutionList[key].Size;
			return Display_FullHD;
		}

		/// <summary>
		/// Groups the keys into families: the four HD keys share the 4K base, while XGA, SVGA and
		/// VGA share the 1024 by 768 base. SP gets 1920 by 720, and any other key falls back to the
		/// 4K base.
		/// </summary>
		public static Size GetBaseResolution(ResolutionKey key)
		{
			switch (key)
			{
				case ResolutionKey.FourK:
				case ResolutionKey.FullHD:
				case ResolutionKey._720p:
				case ResolutionKey._480p:
					return Display_BaseHDTV;

				case ResolutionKey.XGA:
				case ResolutionKey.SVGA:
				case ResolutionKey.VGA:
					return Display_BaseSDTV;

				case ResolutionKey.SP:
					return Display_Unknown;
			}

			return Display_BaseHDTV;

		}

		/// <summary>
		/// Expects an aspect ratio already reduced to its smallest terms and compares it exactly,
		/// in either orientation. (16, 9) and (9, 16) pass, but (1920, 1080) does not.
		/// </summary>
		private static bool IsHD(double wScale, double hScale)
		{
			return (wScale == 16 && hScale == 9)||(wScale == 9 && hScale == 16);
		}
		/// <summary>
		/// The same exact test for 4:3 in either orientation, so (1024, 768) must be reduced to (4,
		/// 3) first.
		/// </summary>
		private static bool IsSD(double wScale, double hScale)
		{
			return (wScale == 4 && hScale == 3)||(wScale == 3 && hScale == 4);
		}


		/// <summary>
		/// 1週あたりの曜日数
		/// </summary>
		public static int WeekNum = 7;

		/// <summary>
		/// 割り込み用設定項目（日付のみ）
		/// </summary>
		public static int InterruptCalendarDateNum = 8;

		/// <summary>
		/// テロップの最小フォントサイズ
		/// </summary>
		public static int TelopMinFontSize = 10;

		/// <summary>
		/// テロップの最大フォントサイズ
		/// </summary>
		public static int TelopMaxFontSize = 1638;

		/// <summary>
		/// Contents登録時の最大文字数
		/// </summary>
		public static int FileNameMaxLength = 80;

		//繰り返し設定
		public static long RepeatSettingUnsetID = -1;

		//繰り返し設定CellのID
		public static long RepeatSettingSimpleColor = -2;

		/// <summary>
		/// Ids without their own colour, such as 0 or 11, get the unset colour.
		/// TimeLineImageColorDic is a property that builds a new dictionary on every read, so this
		/// method builds one for the key check and another for the lookup.
		/// </summary>
		public static System.Windows.Media.SolidColorBrush GetRepeatSettingColor(long id)
		{
			if (TimeLineImageColorDic.ContainsKey(id))
			{
				return TimeLineImageColorDic[id];
			}
			else
			{
				return TimeLineImageColorDic[RepeatSettingUnsetID];
			}
		}

		#region スケジュールの繰り返し設定の色(きれいで多様な色が望ましい)
		/// <summary>
		/// The positive ids 1 to 10 have their own colours. The negative keys are reserved for the
		/// unset and sample states. The brushes here are properties, not fields, so Define's other
		/// members load where no WPF is (the model's tests under Mono).
		/// </summary>
		public static Dictionary<long, System.Windows.Media.SolidColorBrush> TimeLineImageColorDic => new Dictionary<long, System.Windows.Media.SolidColorBrush>
		{
			{ 1, System.Windows.Media.Brushes.MistyRose},
			{ 2, System.Windows.Media.Brushes.LightCyan},
			{3 , System.Windows.Media.Brushes.Honeydew},
			{4 , System.Windows.Media.Brushes.WhiteSmoke},
			{5 , System.Windows.Media.Brushes.Khaki},
			{6 , System.Windows.Media.Brushes.Wheat},
			{7 , System.Windows.Media.Brushes.PaleTurquoise},
			{8 , System.Windows.Media.Brushes.Beige},
			{9 , System.Windows.Media.Brushes.Lavender},
			{10, System.Windows.Media.Brushes.LemonChiffon},
			{RepeatSettingUnsetID , System.Windows.Media.Brushes.Moccasin},
			{RepeatSettingSimpleColor , System.Windows.Media.Brushes.LightSteelBlue}//新規登録、編集、取り消し操作で直接編集モードの見本
		};
		#endregion
		//繰り返し設定END

		////繰り返し設定日数表示色
		public static System.Windows.Media.Brush OneDayColor => System.Windows.Media.Brushes.Lavender;
		/// <summary>
		/// Like the repeat-setting brushes, these are properties, so each brush is fetched only
		/// when read.
		/// </summary>
		public static System.Windows.Media.Brush EveryDayColor => System.Windows.Media.Brushes.PaleGreen;
		public static System.Windows.Media.Brush EveryWeekColor => System.Windows.Media.Brushes.Pink;
		public static System.Windows.Media.Brush PeriodColor => System.Windows.Media.Brushes.Wheat;

		// 完全なTime型が無いので設定する定数DateTime
		public static System.DateTime DefaultDate = new System.DateTime(2019, 1, 1, 0, 0, 0);//2019
		public static int DateHourMax = 24;

		public static int MinutesMax = 59;

		/// <summary>
		/// The Unknown key carries the all-types label, so it stands for the choice that shows
		/// every type. The other keys pair single-display content types with their labels.
		/// </summary>
		public static readonly Dictionary<ContentType, string> SingleContentFilter = new Dictionary<ContentType, string>
		{
			{ContentType.Unknown,     Resources.ContentsType_All},
			{ContentType.Picture,     Resources.ContentsType_Picture},
			{ContentType.Video,       Resources.ContentsType_Movie},
			{ContentType.Telop,       Resources.ContentsType_Telop},
			{ContentType.Html,        Resources.ContentsType_Web},
			{ContentType.Audio,       Resources.ContentsType_Audio},
		};
		/// <summary>
		/// Uses the Multi variants for picture and video, keeps Audio, and has no telop or web
		/// entry.
		/// </summary>
		public static readonly Dictionary<ContentType, string> MultiContentFilter = new Dictionary<ContentType, string>
		{
			{ContentType.Unknown,      Resources.ContentsType_All},
			{ContentType.MultiPicture, Resources.ContentsType_Picture},
			{ContentType.MultiVideo,   Resources.ContentsType_Movie},
			{ContentType.Audio,        Resources.ContentsType_Audio},
		};


		public static readonly Dictionary<ContentScalling, string> ScallingTextDic = new Dictionary<ContentScalling, string>
		{
			{ContentScalling.KeepAspect	, Resources.Aspect_Keep	},
			{ContentScalling.FitLayer	, Resources.Fit_Layer	},
		};

		public static readonly Dictionary<LayoutDirection, string> DirectionTextDic = new Dictionary<LayoutDirection, string>
		{
			{LayoutDirection.Horizontal	, Resources.Direction_Horizon	},
			{LayoutDirection.Vertical	, Resources.Direction_Vertical	},
		};

		public static readonly Dictionary<TelopSpeed, string> TelopSpeedTextDic = new Dictionary<TelopSpeed, string>
		{
			{TelopSpeed.Low		, Resources.Telop_LowSpeed		},
			{TelopSpeed.Middle	, Resources.Telop_MiddleSpeed	},
			{TelopSpeed.High	, Resources.Telop_HighSpeed		},
		};

		/// <summary>
		/// Each speed step adds 120 to the value: Low is 120, Middle 240 and High 360.
		/// </summary>
		public static readonly Dictionary<TelopSpeed, int> TelopSpeedMovingDic = new Dictionary<TelopSpeed, int>
		{
			{TelopSpeed.Low		, 120	},
			{TelopSpeed.Middle	, 240	},
			{TelopSpeed.High	, 360	},
		};

		/// <summary>
		/// Maps each thickness label to a width: label _3 gives 5, _2 gives 3 and _1 gives 1.
		/// </summary>
		public static readonly Dictionary<string, int> GridThicknessDic = new Dictionary<string, int>()
		{
			{Resources.GridThickness_3 , 5},
			{Resources.GridThickness_2 , 3},
			{Resources.GridThickness_1 , 1},
		};

		#region プレゼンテーション：アプリケーション イベント

		#endregion

		#region プレゼンテーション：スケジュール

		/// <summary>
		/// 透明度の選択肢
		/// </summary>
		public static readonly Dictionary<string, double> OpacityDic = new Dictionary<string, double>
		{
			{"100%", 0.00},
			{"90%", 0.10},
			{"80%", 0.20},
			{"70%", 0.30},
			{"60%", 0.40},
			{"50%", 0.50},
			{"40%", 0.60},
			{"30%", 0.70},
			{"20%", 0.80},
			{"10%", 0.90},
			{"0%", 1.00},
		};

		/// <summary>
		/// スケール
		/// </summary>
		public static readonly Dictionary<string, double> ScaleDic = new Dictionary<string, double>
		{
			{"100%", 1.0},
			{"90%", 0.9},
			{"80%", 0.8},
			{"70%", 0.7},
			{"60%", 0.6},
			{"50%", 0.5},
			{"40%", 0.4},
			{"30%", 0.3},
			{"20%", 0.2},
			{"10%", 0.1},
		};
		#endregion
	}

}
