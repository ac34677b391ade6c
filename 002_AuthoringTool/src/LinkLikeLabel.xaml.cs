using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthoringTool
{
    /// <summary>
    /// LinkLikeLabel.xaml の相互作用ロジック
    /// </summary>
    public partial class LinkLikeLabel : UserControl
    {

        public LinkLikeLabel()
        {
            InitializeComponent();
        }

        #region event

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the tunneling routing strategy
        public static RoutedEvent ClickedEvent = EventManager.RegisterRoutedEvent(
            "ClickedEvent", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(LinkLikeLabel));

        // Provide CLR accessors for the event
        public event RoutedEventHandler Clicked
        {
            add { AddHandler(ClickedEvent, value); }
            remove { RemoveHandler(ClickedEvent, value); }
        }
        #endregion event

        // Using a DependencyProperty as the backing store for LabelContent.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LabelContentProperty =
            DependencyProperty.Register("LabelContent", typeof(string), typeof(LinkLikeLabel),
                new PropertyMetadata(string.Empty, OnContentChanged));

        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); }
        }

        /// <summary>
        /// Mirrors the value into the inner Label. This callback does not run for the default empty
        /// string, so the Label keeps its XAML content until LabelContent is first set.
        /// </summary>
        private static void OnContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            LinkLikeLabel ctrl = obj as LinkLikeLabel;
            if (ctrl != null)
            {
                ctrl.Label.Content = ctrl.LabelContent;
            }
        }

        //Commands
        public static RoutedCommand ClickCommand = new RoutedCommand();

        #region method
        /// <summary>
        /// 現在のカーソルを保持
        /// </summary>
        private Cursor _prevCursor = Cursors.Arrow;

        /// <summary>
        /// マウスがコントロールに入ってきたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            // Saved so MouseLeave can restore whatever cursor was set before the hover.
            _prevCursor = this.Cursor;
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// マウスがコントロールから離れたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = _prevCursor;
            // Leaving the control cancels a pending press. A press that is dragged out and
            // released elsewhere does not count as a click.
            _isMouseDown = false;
        }

        private bool _isMouseDown = false;
        /// <summary>
        /// mouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = true;
        }

        /// <summary>
        /// mouseUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click needs both the press and the release on this control. The flag is cleared
            // afterwards so one press yields at most one click.
            if(_isMouseDown)
            {
                if (ClickedEvent != null)
                {
                    RoutedEventArgs args = new RoutedEventArgs(LinkLikeLabel.ClickedEvent);
                    this.RaiseEvent(args);
                }
                _isMouseDown = false;
            }
        }
        #endregion method
    }
}
