/*
 * Builds the XAML-defined user-name editor and limits its UserName field to 64 characters.
 */
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// EditUserNameControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUserNameControl
    {
        public EditUserNameControl()
        {
            InitializeComponent();

            UserName.MaxLength = 64;
        }
    }
}
