using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using AuthoringTool.Properties;
using AuthoringTool.SearchDevice;
using ThreadingTimer = System.Threading.Timer;

namespace AuthoringTool.SearchDevice
{
    /// <summary>
    /// SearchPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchPage
    {
        #region Dependency Properties

        // 検索の指令
        public static readonly DependencyProperty SearchCommandProperty = DependencyProperty.Register("SearchCommand", typeof(System.Windows.Input.ICommand), typeof(SearchPage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public ICommand SearchCommand
        {
            get { return (ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }
        // 選択された数を示す文字列
        public static readonly DependencyProperty SelectedCountTextProperty = DependencyProperty.Register("SelectedCountText", typeof(string), typeof(SearchPage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// The wrapper is private, but bindings use the public registered property, so two-way
        /// binding still works.
        /// </summary>
        private string SelectedCountText
        {
            get { return (string)GetValue(SelectedCountTextProperty); }
            set { SetValue(SelectedCountTextProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(SearchPage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        public SearchPage()
        {
            this.InitializeComponent();
        }

        #region Private Method
        /// <summary>
        /// Recounts the whole list on each call, so it costs one reflection lookup per item.
        /// </summary>
        private void UpdateSelectedCountText()
        {
            int selectedCount = 0;
            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    // Items whose type has no IsSelected property are not counted; where it exists
                    // it must be a bool, or the cast throws.
                    var prop = item.GetType().GetProperty("IsSelected");
                    if (prop != null && (bool)prop.GetValue(item)) selectedCount++;
                }
            }
            // Argument 0 is the selected count and argument 1 the total; with no list both are 0.
            // For example, 3 of 10 items selected passes 3 and 10.
            SelectedCountText = string.Format(AuthoringTool.Properties.Resources.Label_SearchResultCount, selectedCount, ItemsSource?.Count ?? 0);
        }

        private void OnCheckChanged(object sender, EventArgs e)
        {
            UpdateSelectedCountText();
        }
        #endregion
    }
}
