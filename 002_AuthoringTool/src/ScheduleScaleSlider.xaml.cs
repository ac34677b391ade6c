using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// ScheduleScaleSlider.xaml 的互動邏輯
    /// </summary>
    public partial class ScheduleScaleSlider : UserControl
    {
        public ScheduleScaleSlider()
        {
            InitializeComponent();
            // The metadata default is 0, so this assignment runs OnValueChanged and raises
            // ValueChanged during construction, before outside handlers can attach.
            this.Value = 100;
        }

        #region EventRegion
        /// <summary>
        /// Tunnel routing means handlers on ancestors receive the event before this control does.
        /// </summary>
        public static RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(ScheduleScaleSlider));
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
            , typeof(ScheduleScaleSlider)
            , new FrameworkPropertyMetadata(0, OnValueChanged)
        );

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                // Bindings and SetValue calls skip this CLR setter, so the check only affects code
                // that sets Value directly.
                if (Value != value)
                {
                    SetValue(ValueProperty, value);
                }

            }
        }

        /// <summary>
        /// The default of 0 keeps the up button inactive until MaxValue is set above Value.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue"
            , typeof(int)
            , typeof(ScheduleScaleSlider)
            , new FrameworkPropertyMetadata(0, null)
        );

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set
            {
                if (MaxValue != value)
                {
                    SetValue(MaxValueProperty, value);
                }
            }
        }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue"
            , typeof(int)
            , typeof(ScheduleScaleSlider)
            , new FrameworkPropertyMetadata(0)
        );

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

        public static readonly DependencyProperty SmallChangeValueProperty = DependencyProperty.Register(
            "SmallChangeValue"
            , typeof(double)
            , typeof(ScheduleScaleSlider)
            , new FrameworkPropertyMetadata(1.0)
        );

        public double SmallChangeValue
        {
            get { return (double)GetValue(SmallChangeValueProperty); }
            set
            {
                if (SmallChangeValue != value)
                {
                    SetValue(SmallChangeValueProperty, value);
                }
            }
        }
        #endregion

        #region CallBack

        /// <summary>
        /// Raised on every change, including changes that come from the slider through the two-way
        /// binding.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is ScheduleScaleSlider MyScaler)
            {
                RoutedEventArgs RE = new RoutedEventArgs();
                RE.RoutedEvent = ValueChangedEvent;
                MyScaler.RaiseEvent(RE);
            }
        }
        #endregion

        #region EventHandler
        private void DownButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Value > this.MinValue)
            {
                // The step is the slider's SmallChange, bound to SmallChangeValue and cut to an
                // int: 2.7 steps by 2, and anything below 1 steps by 0.
                this.Value -= ((int)(this.MySlider.SmallChange));
            }
        }

        private void UpButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Value < this.MaxValue)
            {
                this.Value += ((int)(this.MySlider.SmallChange));
            }
        }
        #endregion
    }
}
