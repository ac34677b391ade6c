using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Reflection;
using Garlatix;

namespace AuthoringTool
{
	/// <summary>
	/// DeviceList.xaml に対するロジックを持つコントロールです。
	/// </summary>
	public partial class DeviceList
	{
		/// <summary>
		/// Grid-relative position of the last left press on a row, kept only while CanDrag is set;
		/// null means no drag can start.
		/// </summary>
		private Point? _lastPressedPoint = null;

		/// <summary>
		/// DataGrid Header Sort情報を保持するプロパティ
		/// </summary>
		/// 画面切替時にSort情報が消えるのでココで保持する
		private SortInfo _sortInfo = null;

		/// <summary>
		/// デバイスリストの表示方法を指定します（※実装なし）
		/// </summary>
		[DefaultValue(DeviceListDisplayMode.Horizontal)]
		public DeviceListDisplayMode Mode { get; set; }

		/// <summary>
		/// 表示するカラムを指定します。
		/// </summary>
		[DefaultValue(DeviceListColumnType.All)]
		public DeviceListColumnType Columns { get; set; }

		/// <summary>
		/// 列の幅を設定します
		/// </summary>
		[DefaultValue(typeof(ColumnWidthDefinication), "300")]
		public ColumnWidthDefinication ColumnWidth { get; set; }

		/// <summary>
		/// 行選択を可能にするかどうかを指定します。
		/// </summary>
		[DefaultValue(true)]
		public bool IsSelectable { get; set; }

		/// <summary>
		/// ドラッグドロップを有効にするかを設定します
		/// </summary>
		[DefaultValue(false)]
		public bool CanDrag { get; set; }

		/// <summary>
		/// 文字のサイズを指定します。
		/// </summary>
		public double ElementFontSize { get; set; }

		/// <summary>
		/// The selection mode
		/// </summary>
		public DataGridSelectionMode SelectionMode
		{
			get { return (DataGridSelectionMode)this.GetValue(SelectionModeProperty); }
			set { this.SetValue(SelectionModeProperty, value); }
		}

		/// <summary>
		/// The selected items list
		/// </summary>
		public IList SelectedItemsList
		{
			get { return (IList)this.GetValue(SelectedItemsListProperty); }
			set { this.SetValue(SelectedItemsListProperty, value); }
		}

		/// <summary>
		/// The device group list
		/// </summary>
		public IList DeviceGroupList
		{
			get { return (IList)this.GetValue(DeviceGroupListProperty); }
			set { this.SetValue(DeviceGroupListProperty, value); }
		}

		/// <summary>
		/// The selected group index
		/// </summary>
		public int SelectedGroupIndex
		{
			get { return (int)this.GetValue(SelectedGroupIndexProperty); }
			set { this.SetValue(SelectedGroupIndexProperty, value); }
		}

		/// <summary>
		/// Search text
		/// </summary>
		public string SearchText
		{
			get { return (string)this.GetValue(SearchTextProperty); }
			set { this.SetValue(SearchTextProperty, value); }
		}

		/// <summary>
		/// Selected column type
		/// </summary>
		public DeviceColumnType SelectedColumnType
		{
			get { return (DeviceColumnType)this.GetValue(SelectedColumnTypeProperty); }
			set { this.SetValue(SelectedColumnTypeProperty, value); }
		}

		/// <summary>
		/// Selected column index
		/// </summary>
		public int SelectedColumnIndex
		{
			get { return (int)this.GetValue(SelectedColumnIndexProperty); }
			set { this.SetValue(SelectedColumnIndexProperty, value); }
		}

		/// <summary>
		/// The device item list
		/// </summary>
		public IList DeviceItemList
		{
			get { return (IList)this.GetValue(DeviceItemListProperty); }
			set { this.SetValue(DeviceItemListProperty, value); }
		}

		/// <summary>
		/// The selection mode
		/// </summary>
		private static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(DataGridSelectionMode), typeof(DeviceList), new FrameworkPropertyMetadata(DataGridSelectionMode.Extended));

		/// <summary>
		/// The selected items list
		/// </summary>
		public static readonly DependencyProperty SelectedItemsListProperty = DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(DeviceList), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectedItemsListChanged)));

		/// <summary>
		/// The device group list
		/// </summary>
		private static readonly DependencyProperty DeviceGroupListProperty = DependencyProperty.Register("DeviceGroupList", typeof(IList), typeof(DeviceList), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// The selected group index
		/// </summary>
		private static readonly DependencyProperty SelectedGroupIndexProperty = DependencyProperty.Register("SelectedGroupIndex", typeof(int), typeof(DeviceList), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Search text
		/// </summary>
		private static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(DeviceList), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Selected column type
		/// </summary>
		private static readonly DependencyProperty SelectedColumnTypeProperty = DependencyProperty.Register("SelectedColumnType", typeof(DeviceColumnType), typeof(DeviceList), new FrameworkPropertyMetadata(DeviceColumnType.All, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Selected column index
		/// </summary>
		private static readonly DependencyProperty SelectedColumnIndexProperty = DependencyProperty.Register("SelectedColumnIndex", typeof(int), typeof(DeviceList), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// The device item list
		/// </summary>
		private static readonly DependencyProperty DeviceItemListProperty = DependencyProperty.Register("DeviceItemList", typeof(IList), typeof(DeviceList), new FrameworkPropertyMetadata(null));
		public static String DragDataObjectFormat = "DeviceListItems";

		public event EventHandler<Object> ItemDragged;

		/// <summary>
		/// デバイスリストのヘッダクリック時のイベント処理
		/// </summary>
		/// <param name="sender">イベント送信元オブジェクトへの参照.</param>
		/// <param name="e">イベント引数.</param>
		private void DeviceGridView_Sorting(object sender, DataGridSortingEventArgs e)
		{
			// The index counts collapsed columns too, which matches RestoreDeviceListSort because
			// it indexes the same Columns collection.
			int intCol = this.DeviceGridView.Columns.IndexOf(e.Column);
			// Sorting fires before the grid flips the column, so SortDirection still holds the old
			// value. This stores the direction the grid is about to apply: none or Descending
			// becomes Ascending, and Ascending becomes Descending.
			System.ComponentModel.ListSortDirection direction = e.Column.SortDirection != ListSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
			this._sortInfo = new SortInfo(intCol, direction);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceList" /> class.
		/// </summary>
		public DeviceList()
		{
			//DataGridTextColumnのスタイルをリソースから取得してセット
			if (Application.Current.Resources.Contains("BasicDataGridTextColumnStyle"))
			{
				// If the style has no FontSize setter, ElementFontSize stays 0. A setter whose
				// value is not a double makes this cast throw.
				if ((((Style)Application.Current.Resources["BasicDataGridTextColumnStyle"]).Setters.FirstOrDefault(sb => ((Setter)sb).Property.Name == "FontSize")) is Setter setter)
				{
					ElementFontSize = (double)setter.Value;
				}
			}

			InitializeComponent();
			// Columns and ColumnWidth are assigned after construction, so the column layout waits
			// for Loaded. Loaded can fire again when the control is re-added, which reapplies the
			// same layout.
			this.Loaded += this.OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// 配下のコントロールを参照しているので、初期化完了後に変数代入を行う
			int colIndex = 0;

			foreach (DataGridColumn column in this.DeviceGridView.Columns)
			{
				// ColumnのDataTypeIndexを取得する
				DeviceListColumnType dataTypeIndex = DeviceColumn.GetColumnType(column);

				if (this.Columns.HasFlag(dataTypeIndex)) // カラムタイプ可能ならば
				{
					column.Visibility = Visibility.Visible;
					// ColumnWidth is indexed by visible-column position, not by grid position, so
					// its entries line up only with the columns that Columns leaves shown.
					double width = ColumnWidth[colIndex];

					if (width >= 0)
					{
						column.Width = new DataGridLength(width);
					}
					else
					{
						// A negative width means star sizing, so -2 gives 2*. Zero counts as a
						// fixed width of 0.
						column.Width = new DataGridLength(width * -1, DataGridLengthUnitType.Star);
					}

					colIndex++; // カラム数の加算
				}
				else
				{
					column.Visibility = Visibility.Collapsed; // カラム非表示
				}
			}
		}

		/// <summary>
		/// パラメータ変更時の処理を行います。
		/// </summary>
		/// <param name="d">変更されたオブジェクト</param>
		/// <param name="e">変更による引数。</param>
		private static void OnSelectedItemsListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is DeviceList grid)
			{
				var dataGrid = grid.DeviceGridView;

				if (e.NewValue is IList items)
				{
					for (var index = 0; index < dataGrid.SelectedItems.Count; index++)
					{
						var item = dataGrid.SelectedItems[index];
						if (!items.Contains(item))
						{
							// Changing SelectedItems raises SelectionChanged, and
							// OnDeviceListSelectionChanged then writes back to SelectedItemsList.
							// Its Contains checks keep this write-back from adding duplicates.
							dataGrid.SelectedItems.RemoveAt(index);
							// Removing at index shifts the next item into this slot, so the index
							// must step back before the loop advances.
							index--; // 次の要素を再評価するため、インデックスをデクリメント
						}
					}

					// 新たな選択リストの要素を追加
					foreach (var item in items)
					{
						// 選択に追加されていないものだけ処理する
						if (!dataGrid.SelectedItems.Contains(item))
						{
							dataGrid.SelectedItems.Add(item);
						}
					}
				}
				else
				{
					// 新しい値がリストでない場合は、全て選択解除
					dataGrid.SelectedIndex = -1;
				}
			}
		}

		/// <summary>
		/// デバイスリストの選択変更時の処理を行います。
		/// </summary>
		/// <param name="sender">イベント送信元オブジェクトへの参照.</param>
		/// <param name="e">イベント引数.</param>
		private void OnDeviceListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 選択機能が有効な場合のみ
			if (this.IsSelectable && sender is DataGrid)
			{
				foreach (var device in e.AddedItems)
				{
					// Items without an IsSelected property are skipped. A read-only IsSelected or
					// one that is not bool makes SetValue throw.
					var property = device.GetType().GetProperty("IsSelected");
					if (property != null)
					{
						property.SetValue(device, true);
					}

					// IsSelectedの書き換えだけだと、画面を操作することで選択状態が反映されない為
					// SelectedItems → SelectedItemsListを双方向バインドと捉え制御する
					if (this.SelectedItemsList != null && !this.SelectedItemsList.Contains(device))
					{
						this.SelectedItemsList.Add(device);
					}
				}

				foreach (var device in e.RemovedItems)
				{
					var property = device.GetType().GetProperty("IsSelected");
					if (property != null)
					{
						property.SetValue(device, false);
					}

					// IsSelectedの書き換えだけだと、画面を操作することで選択状態が反映されない為
					// SelectedItems → SelectedItemsListを双方向バインドと捉え制御する
					if (this.SelectedItemsList != null && this.SelectedItemsList.Contains(device))
					{
						this.SelectedItemsList.Remove(device);
					}
				}
			}
		}

		/// <summary>
		/// Previews the mouse down.
		/// </summary>
		/// <param name="sender">イベント送信元オブジェクトへの参照。</param>
		/// <param name="e">イベント引数。</param>
		private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is DataGrid grid)
			{
				var point = e.GetPosition(grid);

				var hitResult = VisualTreeHelper.HitTest(grid, point);
				// If nothing is hit, the selection and any pending press are left unchanged.
				if (hitResult == null)
				{
					return;
				}

				var dataGridRow = hitResult.VisualHit.GetVisualParent<DataGridRow>();
				// A null row makes this comparison false, so any press outside a row clears the
				// selection and cancels a pending drag.
				if (dataGridRow?.GetIndex() >= 0)
				{
					// DataGridの行がまちがいなく押下されている時

					// ドラッグ無効の場合は当然無視
					if (!this.CanDrag)
					{
						return;
					}

					this._lastPressedPoint = point;
				}
				else
				{
					grid.UnselectAll();
					this._lastPressedPoint = null;
				}
			}
		}

		/// <summary>
		/// Previews the mouse up.
		/// </summary>
		/// <param name="sender">イベント送信元オブジェクトへの参照。</param>
		/// <param name="e">イベント引数。</param>
		private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			this._lastPressedPoint = null;
		}

		/// <summary>
		/// キー押下時の処理を行います。
		/// </summary>
		/// <param name="sender">イベント送信元オブジェクトへの参照。</param>
		/// <param name="e">イベント引数。</param>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// The modifiers must be exactly Control, so Ctrl+Shift+A is not handled here. Handled
			// is not set, so the grid still gets the key.
			if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
			{
				if (sender is DataGrid grid)
				{
					grid.SelectAll();
				}
			}
		}

		/// <summary>
		/// マウス移動時の処理を行います。
		/// </summary>
		/// <param name="sender">イベント送信元オブジェクトへの参照。</param>
		/// <param name="e">イベント引数。</param>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (sender is DataGrid grid)
			{
				// A drag starts only from a press that OnPreviewMouseDown recorded on a row.
				// Releasing the button or having no recorded press resets the state.
				if (e.LeftButton != MouseButtonState.Pressed || !this._lastPressedPoint.HasValue)
				{
					this._lastPressedPoint = null;
					return;
				}

				var p = e.GetPosition(grid);
				var l = Math.Sqrt(Math.Pow((p.X - this._lastPressedPoint.Value.X), 2) + Math.Pow((p.Y - this._lastPressedPoint.Value.Y), 2));
				// The threshold is 1 unit, so moving from (0,0) to (1,1) gives about 1.41 and
				// already starts a drag.
				if (l > 1)
				{
					if (grid.SelectedIndex >= 0)
					{
						// Only the single SelectedItem is carried, so with several rows selected a
						// drop target receives just one of them.
						var dragData = new DataObject(DeviceList.DragDataObjectFormat, grid.SelectedItem);
						// DoDragDrop blocks until the drop finishes, so ItemDragged is raised
						// afterwards whatever the drop result was.
						DragDrop.DoDragDrop(grid, dragData, DragDropEffects.Copy);
						this.ItemDragged?.Invoke(this, grid.SelectedItem);
					}
				}
			}
		}

		/// <summary>
		/// デバイスリストのソートを前の画面で表示時のものに再現する
		/// </summary>
		public void RestoreDeviceListSort()
		{
			if (this._sortInfo != null)
			{
				this.DeviceGridView.Columns[this._sortInfo.ColumnIndex].SortDirection = this._sortInfo.SortDirection;
				string bindingPath = this.DeviceGridView.Columns[this._sortInfo.ColumnIndex].SortMemberPath;
				// Clearing first leaves a single sort description, so the restored sort replaces
				// any other sort.
				this.DeviceGridView.Items.SortDescriptions.Clear();
				this.DeviceGridView.Items.SortDescriptions.Add(new SortDescription(bindingPath, this._sortInfo.SortDirection));
			}
		}
	}
}
