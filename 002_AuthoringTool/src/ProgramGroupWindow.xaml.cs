using System;
using System.Collections;
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// ProgramGroupWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgramGroupWindow : Window
    {
        public event EventHandler<IList> ProgramsDropped;

        public ProgramGroupWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Re-raises the control's dropped list with this window as the sender.
        /// </summary>
        private void OnProgramsDropped(object sender, IList items)
        {
            ProgramsDropped?.Invoke(this, items);
        }

        /// <summary>
        /// Re-sorting and reselection are done by the control.
        /// </summary>
        public void ProgramGroupListUpdated(string nextGroupName)
        {
            GroupControl.ProgramGroupListUpdated(nextGroupName);
        }
    }
}
