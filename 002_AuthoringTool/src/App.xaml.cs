using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Threading;

using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Garlatix;
using AuthoringTool.Properties;

using Microsoft.Win32;

namespace AuthoringTool
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        #region Properties

        private string ChannelName => $"{App.LocalName} - {Environment.UserName}";

        private string ChannelId => $"ipc://{this.ChannelName}/Message";

        #endregion

        #region [Static Fields]

        private const string CompanyDir = "garlatix";
        private const string ProductDir = "SX Sign Control Software";
        private const string GlobalName = @"Global\SX_SIGN_CONTROL_SOFTWARE";
        private const string LocalName = @"Local\SX_SIGN_CONTROL_SOFTWARE";

        private static readonly string[] SupportedLanguages = { "en-US", "ja-JP" };

        public static string ProjectDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyDir, ProductDir);

        private static Mutex _mutex;
        private static Mutex _localMutex;

        #endregion
        #region [Fields]

        private IpcServerChannel _serverChannel;

        #endregion

        #region [Delegates]

        private delegate void IpcMessageHandler();

        #endregion

        #region [Classes]

        /// <summary>
        /// Marshalled by reference, so a second launch calls InvokeHandler through the IPC channel
        /// and the handler runs in the process that registered it.
        /// </summary>
        private class IpcMessage : MarshalByRefObject
        {
            public Dispatcher Dispatcher { get; }

            public IpcMessageHandler MessageHandler { get; }

            public IpcMessage(Dispatcher dispatcher, IpcMessageHandler handler)
            {
                Dispatcher = dispatcher;
                MessageHandler = handler;
            }

            public void InvokeHandler()
            {
                // Remoting calls arrive on a channel thread, so the handler is queued to the UI
                // dispatcher. BeginInvoke also returns at once, so the calling process does not
                // wait.
                Dispatcher.BeginInvoke(MessageHandler, null);
            }

            /// <summary>
            /// A null lease means the remoted object never expires, so it stays reachable for as
            /// long as the channel is registered.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        #endregion

        #region [Method]

        [STAThread]
        /// <summary>
        /// メインです
        /// </summary>
        public static void Main()
        {
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        private bool CreateProjectDirectory()
        {
            if (!Directory.Exists(ProjectDirectory))
            {
                if (Directory.CreateDirectory(ProjectDirectory) == null)
                {
                    return false;
                }
            }

            return true;
        }

        private string CheckBootOsLanguage()
        {
            const string DefaultLanguage = "en-US";
            const string RegistrySubKey = @"SOFTWARE\garlatix\SX Sign Control Software";
            const string RegistryValueName = "Language";

            string resultLanguage = null;

            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            if (hklm != null)
            {
                RegistryKey productRegistryKey = hklm.OpenSubKey(RegistrySubKey);
                if (productRegistryKey != null)
                {
                    // Reads the 64-bit view, so a 32-bit process sees the same key. A missing
                    // value yields en-US, and unsupported values fall back below.
                    resultLanguage = (string)productRegistryKey.GetValue(RegistryValueName, DefaultLanguage);

                    productRegistryKey.Close();
                    hklm.Close();

                    // 該当言語がサポートされているか.
                    if (!SupportedLanguages.Contains(resultLanguage))
                    {
                        // サポートされていない場合はデフォルト
                        resultLanguage = DefaultLanguage;
                    }
                }
                hklm.Close();
            }

            // Also covers a missing product key.
            return resultLanguage ?? DefaultLanguage;
        }

        private void SetApplicationDesign()
        {
            // 現在のUIカルチャー名.
            string nowCulture = Thread.CurrentThread.CurrentUICulture.Name;

            // Reads CurrentUICulture, so it must run after SetApplicationCulture. Any OS other
            // than Windows 10 gets the win8 styles.
            ResourceDictionary rd_aero = new ResourceDictionary();
            ResourceDictionary rd_garlatix = new ResourceDictionary();

            string os = (PlatformHelper.GetOSVersion() == PlatformHelper.OSVersionType.Windows10) ? @"win10" : @"win8";

            rd_aero.Source = new Uri(@"/PresentationFramework.Aero2, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35;component/themes/aero2.normalcolor.xaml", UriKind.Relative);
            if (nowCulture == "ja-JP")
            {
                rd_garlatix.Source = new Uri(@"/" + Application.ResourceAssembly.FullName + ";component/Style/" + os + "_ja_jp.xaml", UriKind.Relative);
            }
            else
            {
                rd_garlatix.Source = new Uri(@"/" + Application.ResourceAssembly.FullName + ";component/Style/" + os + "_en_us.xaml", UriKind.Relative);
            }
            // Inserting Aero2 last places it first, so the app styles merged after it win on
            // duplicate keys.
            Application.Current.Resources.MergedDictionaries.Insert(0, rd_garlatix);
            Application.Current.Resources.MergedDictionaries.Insert(0, rd_aero);

        }

        /// <summary>
        /// 言語設定適用.
        /// </summary>
        private void SetApplicationCulture()
        {
            string OSLang = CheckBootOsLanguage();
            CultureInfo ci = new CultureInfo(OSLang);

            // The defaults cover threads started later. The current thread already exists and is
            // set separately.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            // OverrideMetadata may be called only once per type, so this method must run once per
            // process.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(ci.IetfLanguageTag)));

        }

        #region Override Methods

        /// <summary>
        /// Startup時の処理
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Hooked first so that failures in the remaining startup are logged and shown.
            this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;

            // ２重起動防止
            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(rule);
            bool createNew;
            // Everyone gets full access, so another account can open the same named mutex without
            // access denied. Only the local mutex is waited on below.
            _mutex = new Mutex(false, GlobalName, out createNew, mutexSecurity);
            _localMutex = new Mutex(false, LocalName, out createNew, mutexSecurity);

            // A zero timeout returns at once. False means another process in this session holds
            // the mutex, so this launch hands over to it and exits.
            if (!_localMutex.WaitOne(0, false))
            {
                // リモートプロセスと接続し、メインウィンドウをアクティブ化する。
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                if (RemotingServices.Connect(typeof(IpcMessage), ChannelId) is IpcMessage message)
                {
                    message.InvokeHandler();
                }

                _mutex.Close();
                _mutex = null;
                _localMutex.Close();
                _localMutex = null;
                this.Shutdown();
                return;
            }

            // Registered before the culture, design and service checks, so a second launch during
            // startup can already connect. MainWindow may still be null then, hence the null
            // checks.
            _serverChannel = new IpcServerChannel(this.ChannelName);
            ChannelServices.RegisterChannel(_serverChannel, true);
            RemotingServices.Marshal(new IpcMessage(this.Dispatcher, () =>
            {
                Application.Current?.MainWindow?.Activate();
                return;
            }), "Message");
            // ▲二度起動 対応

            // ▼言語選択対応 (2014/06/07)
            this.SetApplicationCulture();
            // ▲言語選択対応 (2014/06/07)

            // ▼画面デザイン対応 (2014/06/07)

            // デザイン設定適用.
            this.SetApplicationDesign();

            // ▲画面デザイン対応 (2014/06/07)

            // ログ出力開始.
            SystemLog.Information("SX Sign Control Software Start");

            if (!this.CreateProjectDirectory())
            {
                this.Shutdown(-1);
            }

            try
            {
                // A null manager or any exception counts as the service being unreachable, and the
                // app exits before any window is shown.
                UserManager manager = UserManager.GetUserManager("OnStartup");
                if (manager == null)
                {
                    MessageBoxHelper.ShowError(null, AuthoringTool.Properties.Resources.Msg_ServiceCommunicationError);
                    this.Shutdown();
                    return;
                }
                Console.WriteLine(string.Format("Load Users : {0} member(s)", manager.Users.Count));
            }
            catch (Exception)
            {
                MessageBoxHelper.ShowError(null, AuthoringTool.Properties.Resources.Msg_ServiceCommunicationError);
                this.Shutdown();
                return;
            }

            MainWindowPresenter presenter = new MainWindowPresenter();
            presenter.ShowWindow();
        }

        /// <summary>
        /// OnExit のオーバーライド
        /// </summary>
        /// <param name="e">引数</param>
        protected override void OnExit(ExitEventArgs e)
        {
            // Unregistering releases the channel name for the next launch.
            if (_serverChannel != null)
            {
                ChannelServices.UnregisterChannel(_serverChannel);
                _serverChannel = null;
            }

            try
            {
                _mutex?.Close();
            }
            catch
            {
            }
            _mutex = null;

            try
            {
                _localMutex?.Close();
            }
            catch
            {
            }
            _localMutex = null;

            // An exception in any step skips the steps after it.
            try
            {
                SystemLog.Information("SX Sign Control Software End");

                base.OnExit(e);

                // ログ出力終了.

                SystemLog.Dispose();

                ServiceMediator.Mediator.Dispose();

            }
            catch
            {
            }
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            const string ErrorMessage = "An unhandled exception occurred: {0}\r\n{1}";

            string message = string.Format(ErrorMessage, e.Exception.Message, e.Exception.StackTrace);

            try
            {
                SystemLog.Error("An unhandled exception occurred:" + e.Exception.Message);
                if (e.Exception.InnerException != null)
                {
                    SystemLog.Error("                 Inner exception:" + e.Exception.InnerException.Message);
                }
                SystemLog.Error("place:" + e.Exception.StackTrace);
            }
            catch
            {
            }

            System.Windows.MessageBox.Show(message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            // Marking the exception handled prevents the default crash. The app still shuts down
            // with exit code -1.
            e.Handled = true;
            this.Shutdown(-1);
        }

        #endregion

        #endregion

    }
}
