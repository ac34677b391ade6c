using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    public partial class TransferStatusDataGridCell : UserControl
    {
        /// <summary>
        /// The progress bar with its percent text and the status icon with its text share one grid
        /// cell, so the status row is drawn over the progress.
        /// </summary>
        public TransferStatusDataGridCell()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Bound to the FontSize of both text blocks.
        /// </summary>
        public static readonly DependencyProperty TextFontSizeProperty = DependencyProperty.Register("TextFontSize", typeof(double), typeof(TransferStatusDataGridCell), new FrameworkPropertyMetadata(0.0));
        public double TextFontSize
        {
            get { return (double)this.GetValue(TextFontSizeProperty); }
            set { this.SetValue(TextFontSizeProperty, value); }
        }

        /// <summary>
        /// Shown on a 0–100 bar and as "{0}%", so 42 gives "42%". The bar clamps values outside
        /// 0–100, but the text does not.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(TransferStatusDataGridCell), new FrameworkPropertyMetadata(0));
        public int Progress
        {
            get { return (int)this.GetValue(ProgressProperty); }
            set { if (this.Progress != value) this.SetValue(ProgressProperty, value); }
        }

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(TransferStatus), typeof(TransferStatusDataGridCell), new FrameworkPropertyMetadata(TransferStatus.NoSchedule));
        public TransferStatus Status
        {
            get { return (TransferStatus)this.GetValue(StatusProperty); }
            set { if (this.Status != value) this.SetValue(StatusProperty, value); }
        }

        public static readonly DependencyProperty StatusParameterProperty = DependencyProperty.Register("StatusParameter", typeof(string), typeof(TransferStatusDataGridCell), new FrameworkPropertyMetadata(null));
        public string StatusParameter
        {
            get { return (string)this.GetValue(StatusParameterProperty); }
            set { if (this.StatusParameter != value) this.SetValue(StatusParameterProperty, value); }
        }
    }
}
