using System;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// TextBoxDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TextBoxDialog : Dialog
    {
        public string Label { get; set; }
        public string Text { get; set; }
        public int MaxTextLength { get; set; }
        public string PositiveButtonName { get; set; }
        public string NegativeButtonName { get; set; }
        public Predicate<string> TextValidation { get; set; }

        public TextBoxDialog()
        {
            // Default limit, bound to the TextBox MaxLength.
            this.MaxTextLength = 64;
            this.PositiveButtonName = Properties.Resources.Button_OK;
            this.NegativeButtonName = Properties.Resources.Button_Cancel;
            InitializeComponent();
            // Set on Loaded: callers fill Label and Text after construction, and they announce no
            // change.
            Loaded += (s, e) => DataContext = this;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // A null validator accepts any text, and false keeps the dialog open. Text is current
            // here because the binding updates on every keystroke.
            if (TextValidation?.Invoke(this.Text) == false)
            {
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // Callers read null Text after cancel.
            this.Text = null;
            this.DialogResult = false;
            this.Close();
        }
    }
}
