using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AuthoringTool.Properties;

namespace AuthoringTool
{
	public partial class LayoutTemplateDialog : Dialog
	{
		private static int MinRowHeight = 90;
		private Dictionary<ResolutionKey, LayoutResolution> _resolutionList = Define.MultiLayerResolutionList;

		public LayoutDirection Direction { get; private set; }
		public ResolutionKey Resolution { get; private set; }
		public int TemplateKey { get; private set; }

		public LayoutTemplateDialog() :
			base()
		{
			InitializeComponent();

			InitializeComboItems();
		}

		public bool? ShowDialog(Window owner, LayoutDirection direction, ResolutionKey resolution, int templateKey)
		{
			// These must be set before LoadTemplateInfo, because it reads them.
			this.Direction = direction;
			this.Resolution = resolution;
			this.TemplateKey = templateKey;

			LoadTemplateInfo();

			this.Owner = owner;
			return ShowDialog();
		}

		private void InitializeComboItems()
		{
			ResolutionCombo.ItemsSource = Define.MultiLayerResolutionList.Values.ToList();
			DirectionCombo.ItemsSource = Define.DirectionTextDic.Values.ToList();

			ResolutionCombo.SelectedIndex = 0;
			DirectionCombo.SelectedIndex = 0;

			SetGridImage();
		}

		private void LoadTemplateInfo()
		{
			//解像度
			var selectRes = _resolutionList[Resolution];
			var resolutionList = ResolutionCombo.ItemsSource as List<LayoutResolution>;
			// IndexOf gives -1 when the value is not in the list, which leaves the combo with no
			// selection.
			ResolutionCombo.SelectedIndex = resolutionList.IndexOf(selectRes);

			//方向
			var direction = Define.DirectionTextDic[Direction];
			var directionList = DirectionCombo.ItemsSource as List<string>;
			DirectionCombo.SelectedIndex = directionList.IndexOf(direction);

			//テンプレート
			SetGridImage();
		}

		private ResolutionKey GetSelectedResolution()
		{
			//解像度
			var selectItem = ResolutionCombo.SelectedItem as LayoutResolution;
			// If the selected item matches no entry, this returns the default key.
			return _resolutionList.FirstOrDefault(x => x.Value == selectItem).Key;
		}

		private LayoutDirection GetSelectedDirection()
		{
			//方向
			var index = DirectionCombo.SelectedIndex;
			// With no direction selected, the direction falls back to Horizontal.
			if (index < 0)
			{
				return LayoutDirection.Horizontal;
			}
			var direction = Define.DirectionTextDic.Values.ToList()[index];

			return Define.DirectionTextDic.FirstOrDefault(x => string.Compare(x.Value, direction) == 0).Key;
		}

		private void SetGridImage()
		{
			ImageGrid.Children.Clear();
			ImageGrid.RowDefinitions.Clear();

			//表示対象
			var resolution = GetSelectedResolution();
			var direction = GetSelectedDirection();

			//表示情報を取得
			var basePath = LayoutTemplateDefine.GetDirectoryName(direction, resolution);
			var infoDic = LayoutTemplateDefine.GetDictionary(direction);

			var key = 1;
			var rowIndex = 0;
			// Keys are read in order from 1, and the loop stops at the first key that is missing
			// from the dictionary or whose image resource cannot be opened. Any keys after that
			// gap are never shown.
			while (true)
			{
				if (!infoDic.ContainsKey(key))
				{
					break;
				}
				//テンプレート情報
				var info = infoDic[key];
				var templateFile = LayoutTemplateDefine.GetTemplateFileName(key);

				var path = new Uri(basePath + templateFile);
				if (!CheckUri(path))
				{
					break;
				}
				var image = new LayoutTemplateImage();
				image.ImageUri = path;
				image.Tag = info.Key;
				ImageGrid.Children.Add(image);

				// Odd keys go in the left column of the current row. An even key goes in the right
				// column and closes the row. Example: key 3 is placed at row 1, column 0, and key
				// 4 at row 1, column 1, so key 5 starts row 2.
				if ((key % 2) == 0)
				{
					Grid.SetColumn(image, 1);
					Grid.SetRow(image, rowIndex++);

					ImageGrid.RowDefinitions.Add(new RowDefinition());
				}
				else
				{
					Grid.SetColumn(image, 0);
					Grid.SetRow(image, rowIndex);
				}

				// The image whose key matches the incoming key starts out selected.
				if (key == TemplateKey)
				{
					image.IsSelected = true;
				}
				key++;
			}

			//行の高さを個別に調整する
			key = 0;
			foreach (var row in ImageGrid.RowDefinitions)
			{
				row.MinHeight = MinRowHeight;
				key++;
			}
			//グリッド自体もサイズ調整しないと描画がおかしくなるので別途指定
			ImageGrid.MinHeight = key * MinRowHeight;
		}

		/// <summary>
		/// 指定されたパスの画像が存在するかを判定する
		/// </summary>
		/// <param name="uri">対象パス</param>
		/// <returns>True:存在する</returns>
		private bool CheckUri(Uri uri)
		{
			try
			{
				// Returns false because the call throws when the resource is not found.
				var resource = Application.GetResourceStream(uri);
				return true;
			}
			catch
			{
				return false;
			}
		}

		private bool SaveTemplateInfo()
		{
			//解像度
			Resolution = GetSelectedResolution();
			Direction = GetSelectedDirection();
			//テンプレート
			foreach (var image in ImageGrid.Children)
			{
				if (image is LayoutTemplateImage)
				{
					var imageControl = image as LayoutTemplateImage;
					if (imageControl.IsSelected)
					{
						TemplateKey = int.Parse(imageControl.Tag.ToString());
						return true;
					}
				}
			}
			// When no image is selected this returns false, and OK leaves the dialog open.
			return false;
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			if (SaveTemplateInfo())
			{
				DialogResult = true;
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void LayoutTemplateImage_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var selected = sender as LayoutTemplateImage;

			foreach (var target in ImageGrid.Children.OfType<LayoutTemplateImage>())
			{
				if (target != selected)
				{
					target.IsSelected = false;
				}
				else
				{
					target.IsSelected = true;
				}
			}
		}

		private void ResolutionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Setting SelectedIndex in the constructor and in LoadTemplateInfo fires this handler
			// before the window is shown, so those early calls are ignored.
			if (!IsLoaded)
			{
				return;
			}

			if (GetSelectedResolution() == ResolutionKey.None)
			{
				var dialog = new ProgramWarningMessageBox(MessageBoxWithCheck.ButtonMode.OK);
				dialog.ShowDialog(this, Properties.Resources.Msg_Template_ConfirmResolution);
			}

			SetGridImage();
		}

		private void DirectionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetGridImage();
		}
	}
}
