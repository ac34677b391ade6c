using System.Reflection;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;

namespace AuthoringTool
{
    /// <summary>AboutDialog.xaml の相互作用ロジック</summary>
    public partial class AboutDialog : Garlatix.Dialog
    {
        public AboutDialog(Window owner)
        {
            // DataContext is set before InitializeComponent, so bindings resolve against the
            // assembly info from the start.
            DataContext = new AssemblyInfo(Assembly.GetExecutingAssembly());
            Owner = owner;
            InitializeComponent();
        }

        private void OKButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
