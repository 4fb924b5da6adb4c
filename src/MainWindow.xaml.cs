/*
 * Shows the progress of a build download that a separate downloader process carries out, then
 * upgrades the local native database for that build. The constructor ties each DownloadTaskService
 * event to a status line, registers OnMewDownloaderConnected with Gengar, and then starts the
 * downloader exe with the pipe name. Once connected, the window sends the download task. On
 * success, the database upgrade runs on a thread-pool task. ShowStatus goes through the
 * Dispatcher, so any thread may call it.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using MewCommon.GengarEntity;
using OddishClientUpdater.Gengar.ServerApi;
using OddishClientUpdater.NativeDBUpgrade;

namespace OddishClientUpdater
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            DownloadTaskService.DownloadPreprocessStarted += () => ShowStatus("正在准备下载");
            DownloadTaskService.DownloadPreprocessEnded += () => ShowStatus("下载准备完成");
            DownloadTaskService.DownloadStarted += () => ShowStatus("正在下载");
            DownloadTaskService.DownloadEnded += () => ShowStatus("下载完成");
            DownloadTaskService.DownloadPostprocessStarted += () => ShowStatus("正在处理下载的文件");
            DownloadTaskService.DownloadPostprocessEnded += () => ShowStatus("下载的文件处理完成");
            DownloadTaskService.DownloadTaskSucceed += OnDownloadTaskSucceed;
            DownloadTaskService.DownloadTaskFail += failType => ShowStatus($"下载失败：{failType}");

            // Registering the connection callback before starting the process means it is in place
            // by the time the downloader gets the pipe name.
            Gengar.Gengar.Instance.Init(OnMewDownloaderConnected);

            Process.Start(App.mewExePath, Gengar.Gengar.PipeName);
        }

        private void OnMewDownloaderConnected()
        {
            var task = new DownloadTask { AppId = App.appId, BuildId = App.buildId, TargetPath = App.targetPath };
            Gengar.RequestToClient.DownloadTaskService.Create(Gengar.Gengar.Instance.GengarConnection, task);
        }

        private void OnDownloadTaskSucceed()
        {
            ShowStatus("下载成功，正在升级本地数据库");

            Task.Run(() =>
            {
                try
                {
                    new UpgradeWorker().Upgrade(App.buildId);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("[MainWindow] native db upgrade fail: {0}", exception.Message);
                    ShowStatus("本地数据库升级失败");
                    // Returning here skips the final status and the auto-exit, so the window stays
                    // open showing the failure.
                    return;
                }

                ShowStatus("更新完成");
                if (App.IsAutoExit)
                {
                    // This code runs on a Task.Run thread, and a WPF window can only be closed on
                    // its own UI thread.
                    Dispatcher.Invoke(Close);
                }
            });
        }

        private void ShowStatus(string status)
        {
            Dispatcher.Invoke(() => statusText.Text = status);
        }
    }
}
