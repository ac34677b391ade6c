using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AuthoringTool
{
    /// <summary>
    /// The ten keys of a selector setting: each key shows the program it selects. A program dropped
    /// on a key (PROGRAM_DROP_DATA_FMT) is bound to it, and a key's Remove button unbinds it; both
    /// change Setting and raise SettingChanged.
    /// </summary>
    public partial class TenKeyControl : UserControl
    {
        public const string PROGRAM_DROP_DATA_FMT = "SelectorProgramDropData";

        /// <summary>
        /// Background of a key (or a display slot) that has something assigned.
        /// </summary>
        public static readonly Brush RegisterdColor = Brushes.LightSkyBlue;

        /// <summary>
        /// Background of a key (or a display slot) left empty.
        /// </summary>
        public static readonly Brush ORDarkGrayColor = Brushes.DarkGray;

        private static readonly int[] KeyCodes = { 7, 8, 9, 4, 5, 6, 1, 2, 3, 0 };

        public static readonly DependencyProperty SettingProperty = DependencyProperty.Register(
            "Setting", typeof(SelectorSetting), typeof(TenKeyControl),
            new FrameworkPropertyMetadata(null, (obj, e) => ((TenKeyControl)obj).UpdateKeys()));

        /// <summary>
        /// The edited selector setting; its key bindings are changed in place.
        /// </summary>
        public SelectorSetting Setting
        {
            get { return (SelectorSetting)GetValue(SettingProperty); }
            set { SetValue(SettingProperty, value); }
        }

        public event EventHandler SettingChanged;

        public TenKeyControl()
        {
            InitializeComponent();
            UpdateKeys();
        }

        private void UpdateKeys()
        {
            KeyPanel.Children.Clear();
            var programManager = ProjectManager.GetProgramManager();
            foreach (var code in KeyCodes)
            {
                var pair = Setting?.ProgramKeyPairs.FirstOrDefault(pk => pk.KeyCode == code);
                var program = pair == null ? null : programManager.GetProgram(pair.ProgramId);

                var remove = new Button { Content = "Remove", Tag = code, IsEnabled = pair != null, HorizontalAlignment = HorizontalAlignment.Right };
                remove.Click += RemoveButton_Click;
                var number = new TextBlock { Text = code.ToString(), FontSize = 18, FontWeight = FontWeights.Bold };
                var name = new TextBlock { Text = pair == null ? string.Empty : program?.Name ?? Properties.Resources.Label_UnknownProgram, TextWrapping = TextWrapping.Wrap };
                DockPanel.SetDock(remove, Dock.Bottom);
                DockPanel.SetDock(number, Dock.Top);
                var panel = new DockPanel();
                panel.Children.Add(remove);
                panel.Children.Add(number);
                panel.Children.Add(name);

                var key = new Border
                {
                    Tag = code,
                    Margin = new Thickness(2),
                    Padding = new Thickness(4),
                    MinHeight = 80,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Background = pair == null ? ORDarkGrayColor : RegisterdColor,
                    AllowDrop = Setting != null,
                    Child = panel
                };
                key.Drop += Key_Drop;
                KeyPanel.Children.Add(key);
            }
        }

        private void Key_Drop(object sender, DragEventArgs e)
        {
            if (Setting != null && e.Data.GetData(PROGRAM_DROP_DATA_FMT) is Program program)
            {
                Setting.AddProgram((int)((FrameworkElement)sender).Tag, program.Id);
                UpdateKeys();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            Setting?.RemoveProgram((int)((FrameworkElement)sender).Tag);
            UpdateKeys();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
