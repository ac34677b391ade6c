using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// An integer input with up and down buttons. What the user types or steps to is kept between
    /// Minimum and Maximum (a value set from code or a binding is taken as it is, so a limit bound
    /// later never rewrites it). A typed value is taken on Enter or when the box loses focus;
    /// ValueChanged is raised for every change.
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(int.MaxValue));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public NumericUpDown()
        {
            InitializeComponent();
            ValueText.Text = Value.ToString();
        }

        /// <summary>The number within Minimum and Maximum.</summary>
        private int Clamp(int number)
        {
            if (number > Maximum)
            {
                number = Maximum;
            }
            return number < Minimum ? Minimum : number;
        }

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)obj;
            control.ValueText.Text = control.Value.ToString();
            control.RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
        }

        /// <summary>Takes the typed number; text that is no number shows the value again.</summary>
        private void TakeText()
        {
            if (int.TryParse(ValueText.Text, out var number))
            {
                Value = Clamp(number);
            }
            ValueText.Text = Value.ToString();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            TakeText();
            Value = Clamp(Value + 1);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            TakeText();
            Value = Clamp(Value - 1);
        }

        private void ValueText_LostFocus(object sender, RoutedEventArgs e)
        {
            TakeText();
        }

        private void ValueText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TakeText();
            }
        }
    }
}
