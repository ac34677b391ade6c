using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    public partial class ScaleSlider : UserControl
    {
        public ScaleSlider()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to MySlider; the default MinValue
            // of 10 removes no preset.
            this.SetSliderLimit();
            this.SetWatermarkText();
        }

        /// <summary>
        /// Presets are kept in descending order. Combo indexes, the slider range and ZoomIn/ZoomOut
        /// all rely on Keys coming back in this order.
        /// </summary>
        private Dictionary<string, int> _comboItems = new Dictionary<string, int>()
        {
            { "300%", 300 },
            { "250%", 250 },
            { "200%", 200 },
            { "175%", 175 },
            { "150%", 150 },
            { "100%", 100 },
            { "75%", 75 },
            { "50%", 50 },
            { "25%", 25 },
            { "10%", 10 }
        };

        public List<string> ComboItems
        {
            get { return this._comboItems.Keys.ToList(); }
        }

        private void SetWatermarkText()
        {
            // ZoomIn and ZoomOut read the current value back from this text by dropping the
            // trailing '%'.
            this.WaterMark.Content = string.Format("{0}%", this.Value);
        }

        #region EventRegion
        public static RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(ScaleSlider));
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
        #endregion

        #region DPRegion
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value"
            , typeof(int)
            , typeof(ScaleSlider)
            , new FrameworkPropertyMetadata(100, OnValueChanged));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                if (Value != value)
                {
                    SetValue(ValueProperty, value);
                }
            }
        }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue"
            , typeof(int)
            , typeof(ScaleSlider)
            , new FrameworkPropertyMetadata(10, OnMinValueChanged));

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set
            {
                if (MinValue != value)
                {
                    SetValue(MinValueProperty, value);
                }
            }
        }
        #endregion

        #region CallBack

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is ScaleSlider MyScaler)
            {
                MyScaler.SetWatermarkText();
                string text = MyScaler.WaterMark.Content.ToString();

                // A value matching a preset selects it and hides the watermark. Any other value,
                // such as 137 from dragging the slider, clears the combo text and shows "137%"
                // over it.
                if (MyScaler.ComboItems.Contains(text))
                {
                    int index = MyScaler.ComboItems.IndexOf(text);
                    // Setting the same index again is skipped, because a change raises
                    // SelectionChanged, which writes Value back.
                    if (MyScaler.MyCombo.SelectedIndex != index)
                        MyScaler.MyCombo.SelectedIndex = index;
                    MyScaler.WaterMark.Visibility = Visibility.Hidden;
                }
                else
                {
                    MyScaler.MyCombo.Text = string.Empty;
                    MyScaler.WaterMark.Visibility = Visibility.Visible;
                }

                RoutedEventArgs RE = new RoutedEventArgs();
                RE.RoutedEvent = ValueChangedEvent;
                MyScaler.RaiseEvent(RE);
            }
        }

        private static void OnMinValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is ScaleSlider MyScaler)
            {
                MyScaler.SetSliderLimit();
                MyScaler.SetWatermarkText();
            }
        }
        #endregion

        private void SetSliderLimit()
        {
            // Removed presets never come back if MinValue is lowered again. MinValue 50 leaves
            // presets 300 down to 50 and a slider range of 50–300. MinValue must stay at or below
            // 300 so that one preset remains.
            var removeItems = this._comboItems.Where(dic => dic.Value < this.MinValue).ToList();
            foreach (var item in removeItems)
                this._comboItems.Remove(item.Key);

            var lastItem = this.ComboItems[this.ComboItems.Count - 1];
            var firstItem = this.ComboItems[0];
            this.MySlider.Minimum = this._comboItems[lastItem];
            this.MySlider.Maximum = this._comboItems[firstItem];
        }

        #region ExternalMethod
        public void ZoomIn()
        {
            string text = WaterMark.Content.ToString();
            int currentValue = int.Parse(text.Remove(text.Length - 1, 1));

            for (int i = 0; i < this.ComboItems.Count - 1; i++)
            {
                var key1 = this.ComboItems[i];
                var key2 = this.ComboItems[i + 1];
                int ratio1 = this._comboItems[key1];
                int ratio2 = this._comboItems[key2];  

                // Picks the bracket ratio2 <= value < ratio1 and moves up to ratio1: 137 goes to
                // 150, and 100 goes to 150. At the largest preset nothing matches and the value
                // stays.
                if (currentValue < ratio1 && currentValue >= ratio2)
                {
                    MyCombo.SelectedIndex = i;
                    this.MyComboDropDownClosed(this, null);
                    return;
                }
            }
        }

        public void ZoomOut()
        {
            string text = WaterMark.Content.ToString();
            int currentValue = int.Parse(text.Remove(text.Length - 1, 1));

            for (int i = 0; i < this.ComboItems.Count - 1; i++)
            {
                var key1 = this.ComboItems[i];
                var key2 = this.ComboItems[i + 1];
                int ratio1 = this._comboItems[key1];
                int ratio2 = this._comboItems[key2];

                // Picks the bracket ratio2 < value <= ratio1 and moves down to ratio2: 137 goes to
                // 100, and 100 goes to 75. At the smallest preset nothing changes.
                if (currentValue <= ratio1 && currentValue > ratio2)
                {
                    MyCombo.SelectedIndex = i + 1;
                    this.MyComboDropDownClosed(this, null);
                    return;
                }
            }
        }
        #endregion

        #region EventHandler
        private void MyComboDropDownClosed(object sender, System.EventArgs e)
        {
            string key = MyCombo.Text;
            if (this._comboItems.ContainsKey(key))
            {
                int ratio = this._comboItems[key];
                this.Value = ratio;
            }
        }

        private void MyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = this.MyCombo.SelectedIndex;
            if (index < 0)
                return;

            var key = this._comboItems.Keys.ToList()[index];
            this.Value = this._comboItems[key];
        }

        private void DownButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ZoomOut();
        }

        private void UpButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ZoomIn();
        }
        #endregion
    }
}
