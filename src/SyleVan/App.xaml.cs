using Microsoft.Win32;
using System;
using System.Windows;
using static SyleVan.Utils.Config;

namespace SyleVan
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Иконка лаунчера в трее
        public static System.Windows.Forms.NotifyIcon nIcon = new();

        private static MainWindow? mainWindow;
        private static string? _installId;

        // Идентификатор установки: создаётся при первом обращении и хранится в реестре
        public static string installId
        {
            get
            {
                if (_installId == null)
                {
                    _installId = Registry.GetValue(LORROREN_REGISTRY_KEY, "installId", null) as string ?? Guid.NewGuid().ToString();
                    Registry.SetValue(LORROREN_REGISTRY_KEY, "installId", _installId);
                }
                return _installId;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            SingleInstance.Make(SingleInstanceModes.ForEveryUser);

            nIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath!);
            nIcon.Text = "SyleVan Лаунчер";
            nIcon.Visible = true;
            nIcon.Click += (sender, args) => ShowMainWindow();

            base.OnStartup(e);
        }

        // Главное окно лаунчера (одно на процесс)
        public static MainWindow GetMainWindow()
        {
            if (mainWindow == null)
            {
                mainWindow = new MainWindow();
                Current.MainWindow = mainWindow;
            }
            return mainWindow;
        }

        // Показать окно лаунчера из трея или по сигналу второй копии
        public static void ShowMainWindow()
        {
            Window? window = Current.MainWindow;
            if (window == null) return;
            window.Show();
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
        }

        public static void Minimize()
        {
            GetMainWindow().WindowState = WindowState.Minimized;
        }

        public static void Close()
        {
            nIcon.Visible = false;
            nIcon.Dispose();
            Current.Shutdown();
        }
    }
}
