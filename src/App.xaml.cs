/*
 * Runs the updater's startup sequence. It exits at once if another instance of this assembly is
 * already running. Otherwise it opens a file log, hooks handlers for unhandled exceptions, stores
 * the start arguments and loads the client config, then checks the environment settings and the
 * launch arguments. It works out the target and MewDownloader paths next to the exe's parent
 * directory and shows MainWindow. Any failed check ends with a popup or message box followed by
 * Shutdown, and the main window is never created.
 */
using System;
using System.Reflection;
using System.Windows;
using OddishClientLib;
using OddishClientLib.Http;
using OddishClientLib.Log;
using OddishClientLib.Ui;

namespace OddishClientUpdater
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Opened in Application_Startup only after the single-instance check passes, and closed in
        /// Application_Exit, so it stays null when a second instance shuts down.
        /// </summary>
        private FileLog fileLog;
        /// <summary>
        /// Created on first use by ShowErrorPopupWindow and reused on later calls.
        /// </summary>
        private MessageBoxWindow messageBoxWindow;

        public static string appId = "YOUR_APP_ID";
        public static string buildId = "YOUR_BUILD_ID";
        /// <summary>
        /// Set during startup to the "Oddish" folder beside the exe's parent directory, as a string
        /// from ToString(true).
        /// </summary>
        public static string targetPath = "";
        public static string mewExePath = "";
        /// <summary>
        /// Becomes true only when the first argument exactly matches one of the two LAUNCH_FROM
        /// markers; otherwise stays false.
        /// </summary>
        public static bool IsAutoExit = false;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Instances are told apart by the executing assembly's name;
            // LaterInstanceStartCallback only logs.
            var isFirstInstance = ApplicationInstanceManager.ApplicationInstanceManager
                .IsFirstInstance(Assembly.GetExecutingAssembly().GetName().Name, LaterInstanceStartCallback);

            if (!isFirstInstance)
            {
                Console.WriteLine("[ApplicationInstance.Info] another instance is running, shutdown myself");

                // Shutdown does not end this method, so the return keeps the rest of startup from
                // running.
                Current.Shutdown();

                return;
            }

            this.fileLog = new FileLog();
            this.fileLog.Open("oddish-client-updater.log.txt");

            // Handlers are attached after the log is open: this one covers the UI dispatcher
            // thread, and the next one covers every other thread.
            this.DispatcherUnhandledException += Application_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            DataContext.DataContext.Init();
            DataContext.DataContext.StartArgsStorage.StartArgs = e.Args;

            try
            {
                ClientConfig.ClientConfig.Init(Env.Directory.RootDir());
            }
            catch (Exception exception)
            {
                // An HttpException wrapped as the inner exception is treated as a network failure;
                // any other exception counts as a config failure.
                if (exception.InnerException != null && exception.InnerException is HttpException)
                {
                    Console.WriteLine("[App] updater client config init network fail: {0}", exception.InnerException.Message);

                    // The popup is modal and its button shuts the app down; the return leaves
                    // startup without creating a main window.
                    this.ShowErrorPopupWindow("网络连接失败");

                    return;
                }
                else
                {
                    Console.WriteLine("[App] client config init fail: {0}", exception.Message);

                    this.ShowErrorPopupWindow("初始化配置信息失败");

                    return;
                }
            }

            var environment = ClientConfig.ClientConfig.Environment;
            // ServerUrl is needed for the Mew API host and Updater for the startup flag below, so
            // a missing one stops startup.
            if (environment == null || environment.ServerUrl == null || environment.Updater == null)
            {
                Console.WriteLine("[Config.Error] fetch environment/serverUrl/updater config fail");

                this.ShowErrorPopupWindow("获取配置信息失败");

                return;
            }

            MewCommon.Config.SetMewApiHost(environment.ServerUrl.MewApiUrl);

            if (e.Args.Length == 0)
            {
                // 如果在桌面直接双击本程序，需要先检查正在运行的客户端
                if (OddishClientLib.Process.ProcessUtil.IsProcessRunning("OddishClientPc"))
                {
                    System.Windows.MessageBox.Show("已经有OddishClientPc.exe进程在运行，请先关闭");
                    Current.Shutdown();
                    return;
                }
            }
            else
            {
                // The comparison is exact and case-sensitive; for example, args
                // ["LAUNCH_FROM_INSTALLER", "x"] sets IsAutoExit, while ["launch_from_installer"]
                // does not.
                if (e.Args[0].Equals("LAUNCH_FROM_CLIENT_PC") || e.Args[0].Equals("LAUNCH_FROM_INSTALLER"))
                {
                    //自动退出
                    IsAutoExit = true;
                }
            }

            // If ExeDir() is C:\A\Updater, its parent is C:\A, so targetPath becomes C:\A\Oddish
            // and the Mew path becomes C:\A\Mew\MewDownloader.exe.
            var exeDirectory = OddishClientLib.OddishPath.ExeDir().Parent();
            targetPath = exeDirectory.Join("Oddish").ToString(true);

            var mewExe = exeDirectory.Join("Mew", "MewDownloader.exe");
            mewExePath = mewExe.ToString(true);
            // Either value of the flag shuts down when MewDownloader.exe is absent; only the
            // message differs, and the second one includes the path.
            if (environment.Updater.IsEnableUpdateWhenStartup)
            {
                if (!mewExe.IsFile())
                {
                    System.Windows.MessageBox.Show("Mew 文件缺失，请尝试从OddishClientPc.exe启动进行修复");
                    Current.Shutdown();
                    return;
                }
            }
            else
            {
                if (!mewExe.IsFile())
                {
                    System.Windows.MessageBox.Show($"Mew 文件{mewExe} 缺失，请检查！");
                    Current.Shutdown();
                    return;
                }
            }

            // Attached only here, so shutdowns earlier in startup do not run Application_Exit.
            Current.Exit += Application_Exit;

            // 程序一启动就显示主窗体
            Current.MainWindow = new MainWindow();
            // With OnMainWindowClose, closing MainWindow ends the application.
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            Current.MainWindow.Show(); // 显示主窗口
        }

        /// <summary>
        /// Fills the shared popup with a single "OK"-style button, since the right button text is
        /// empty, and shows it modally; clicking closes it and shuts down.
        /// </summary>
        private void ShowErrorPopupWindow(string mainTitle)
        {
            if (this.messageBoxWindow == null)
            {
                this.messageBoxWindow = new MessageBoxWindow();
            }

            this.messageBoxWindow.WindowTitle = "错误";
            this.messageBoxWindow.MainTitle = mainTitle;
            this.messageBoxWindow.Subtitle = string.Empty;
            this.messageBoxWindow.LeftButtonText = "确定";
            this.messageBoxWindow.RightButtonText = string.Empty;

            this.messageBoxWindow.LeftButtonClick += (clickSender, args) =>
            {
                this.messageBoxWindow.Close();

                Current.Shutdown();
            };

            this.messageBoxWindow.PopupModally();
        }


        /// <summary>
        /// Covers exceptions from non-UI threads; if ExceptionObject is not an Exception, the null
        /// dereference falls through to the catch message.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception exception = e.ExceptionObject as Exception;
                System.Windows.MessageBox.Show("2非WPF窗体线程异常 : \n\n" + exception.Message + Environment.NewLine + exception.StackTrace);
            }
            catch
            {
                System.Windows.MessageBox.Show("不可恢复的WPF窗体线程异常，应用程序将退出！");
            }
        }

        private void LaterInstanceStartCallback(object sender, ApplicationInstanceManager.InstanceCallbackEventArgs args)
        {
            Console.WriteLine("[ApplicationInstance.Info] another instance run");
        }

        /// <summary>
        /// Shows the UI-thread exception's message and stack trace; if building or showing that box
        /// throws, a fixed fallback message is shown instead.
        /// </summary>
        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                Exception exception = e.Exception;
                System.Windows.MessageBox.Show("1WPF窗体线程异常 : \n\n" + exception.Message + Environment.NewLine + exception.StackTrace);
            }
            catch
            {
                System.Windows.MessageBox.Show("不可恢复的WPF窗体线程异常，应用程序将退出！");
            }
        }

        /// <summary>
        /// The null check covers runs where startup never opened the log.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (this.fileLog != null)
            {
                this.fileLog.Close();
            }
        }

    }
}
