/*
 * Runs the launcher's startup splash: it writes first-run registry and autostart entries, places a
 * desktop shortcut, then fetches api.json and compares its version with the running assembly. A 10
 * ms timer spins the progress arc and checks connectivity until CheckUpdates sets isDataLoaded,
 * and then the main window opens. When a newer version is listed, the timer stops and the arc
 * tracks the download of update.zip instead, then the extraction on a worker task. During
 * extraction the running exe is renamed to SyleVan.exe.delete, the archive overwrites the app
 * folder, the new exe starts and this process exits. The next launch finds the .delete file,
 * removes it and announces the update.
 */
using SyleVan.Utils;
using Ionic.Zip;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WindowsShortcutFactory;
using static SyleVan.Utils.Config;


namespace SyleVan
{
    /// <summary>
    /// Логика взаимодействия для SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        /// <summary>
        /// Drives the idle arc animation and the network check; CheckUpdates stops it when an
        /// update begins or a request fails.
        /// </summary>
        DispatcherTimer _progressTimer;

        /// <summary>
        /// Set only after api.json loads and no newer version is listed; updateProgress polls it to
        /// hand over to the main window, so on the update path it stays false.
        /// </summary>
        bool isDataLoaded = false;

        public SplashScreen()
        {
            // Аналитика запуска флоу приложения
            Analytics.TrackEvent("SplashScreen().START");

            // InitializeComponent must come first so that progress and update exist, and the timer
            // must exist before CheckUpdates, which calls Stop on it.
            InitializeComponent();
            InitializeProgressTimer();
            InitializeRegistrySettings();
            CheckShortCut();

            var ver = Assembly.GetExecutingAssembly().GetName().Version;

            // Если найден удаляемый файл - поздравление с обновлением!
            string FilePath = $"{APP_PATH}\\SyleVan.exe.delete";
            // startUnZip leaves this file behind when it swaps in a new exe, so deleting it here
            // and showing the version dialog marks the first run after an update.
            if (File.Exists(FilePath))
            {
                // Удаляем файл
                File.Delete(FilePath);

                // Сообщаем пользователю о новой версии
                Dialog.Show("Лаунчер обновился", $"На форуме проекта вы можете посмотреть, что нового в версии v{ver}.", false);
            }

            // Проверяем наличие новой версии
            CheckUpdates();
        }

        private void InitializeProgressTimer()
        {
            _progressTimer = new DispatcherTimer();
            // Each tick runs updateProgress, which checks connectivity and adds 8 to the arc's
            // EndAngle.
            _progressTimer.Interval = TimeSpan.FromSeconds(0.01);
            _progressTimer.Tick += new EventHandler(updateProgress);
            _progressTimer.Start();
        }

        // Создаем системные данные приложения: Настройка реестра, Добавление в автозагрузку и т.п.
        private void InitializeRegistrySettings()
        {
            Analytics.TrackEvent("InitializeRegistrySettings().START");

            // Если в реестре CurrentUser нет кей с названием nick (ключ ввода ника в лаунчере)
            if (Registry.GetValue(LORROREN_REGISTRY_KEY, "nick", "") == null)
            {
                // Создаем основной кей
                Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("SYLEVAN");

                // Добавляем в автозагрузку приложение
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\", true);
                // BaseDirectory ends with a separator, so GetDirectoryName returns the app folder
                // itself (C:\App\ gives C:\App), and the Run entry points at the running
                // SyleVan.exe. Registry.GetValue returns null only for a missing key and returns
                // the empty default when just the nick value is absent, so this branch runs only
                // while the SYLEVAN key is missing.
                rk.SetValue("SyleVan", $"{Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)}\\SyleVan.exe");
                rk.Close();
            }

            Analytics.TrackEvent("InitializeRegistrySettings().END");
        }

        // Проверка ярлыка приложения
        private void CheckShortCut()
        {
            Analytics.TrackEvent("CheckShortCut().START");

            try
            {
                // The shortcut targets a SyleVanLauncher folder under local app data, which is
                // created if absent; this is not necessarily the folder this process runs from.
                string path_dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SyleVanLauncher\\";
                string path_exe = path_dir + "\\SyleVan.exe";

                if (!Directory.Exists(path_dir))
                {
                    Directory.CreateDirectory(path_dir);
                }

                using (var shortcut = new WindowsShortcut
                {
                    Path = path_exe,
                    Description = "Лаунчер Lorroren RolePlay.",
                    WorkingDirectory = path_dir
                })
                {
                    // Written to the desktop on each start; any failure here is logged to App
                    // Center and swallowed so the splash continues.
                    shortcut.Save(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\SyleVan.lnk");
                    Analytics.TrackEvent("CheckShortCut().END");
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("CheckShortCut().ERROR");
                Crashes.TrackError(ex);
            }
        }

        /*
         * Общая функция по обновлению системы (Самообновление лаунчера)
         */
        private async void CheckUpdates()
        {
            // Аналитика процесса проверки обновлений
            Analytics.TrackEvent("CheckUpdates().START");

            // Используем специальный HTTP клиент
            using (HttpClient client = new HttpClient())
            {
                // Указываем заголовки запроса
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // CheckUpdates is async void, so the constructor returns at the first await and
                // the rest of this method resumes on the UI thread. Only HTTP and JSON exceptions
                // are caught here, and each one stops the timer, reports and exits.
                try
                {
                    Analytics.TrackEvent("CheckUpdates() > GET api.json");
                    // The parsed record is kept in Config.api for the rest of the launcher;
                    // versions are then compared component by component, e.g. 1.2.0 from the API
                    // is newer than an assembly at 1.1.0.0.
                    var response = await client.GetFromJsonAsync(API_LINK + "api.json", typeof(API));
                    Analytics.TrackEvent("CheckUpdates() < api.json");

                    // Если мы получили ответ с API лаунчера то двигаемся дальше
                    if (response is API _api)
                    {
                        // Сохраняем ответ
                        api = _api;

                        // Получаем версию лаунчера
                        Version curVer = Assembly.GetExecutingAssembly().GetName().Version;

                        // Получаем данные о последней версии лаунчера из API
                        Version newVer = Version.Parse(api.version);

                        // Если новая версия лаунчера больше текущей значит зашли в обновление лаунчера
                        if (newVer > curVer)
                        {
                            // Аналитическое событие = Обновление лаунчера
                            Analytics.TrackEvent("CheckUpdates() - Need self-update",
                                new Dictionary<string, string> { { "newVer", newVer.ToString() }, { "curVer", curVer.ToString() } }
                            );

                            // Показываем надпись об обновлении лаунчера
                            update.Visibility = Visibility.Visible;
                            // Останавливаем на сплеше анимацию прогрессбара
                            _progressTimer.Stop();

                            // The arc is reused to show download progress. The completed handler
                            // starts the extraction, while the awaited task carries any failure
                            // into the catch below.
                            WebClient webClient = new WebClient();
                            // CreateDirectory does nothing if the downloads folder already exists.
                            Directory.CreateDirectory(DOWNLOADS_PATH);

                            // Событие - Прогресс скачвания файла
                            webClient.DownloadProgressChanged += update_DownloadProgressChanged;

                            // Событие - Обработка события завершения скачивания файла
                            webClient.DownloadFileCompleted += update_DownloadFileCompleted;

                            try
                            {
                                Analytics.TrackEvent("CheckUpdates().SelfUpdate > GET update.zip");
                                // On failure WebClient raises DownloadFileCompleted with an error,
                                // which the handler ignores, and the awaited task throws the
                                // WebException handled below.
                                await webClient.DownloadFileTaskAsync(new Uri($"{API_LINK}/update.zip"), DOWNLOADS_PATH + "\\update.zip");
                            }
                            catch (WebException ex)
                            {
                                Analytics.TrackEvent($"CheckUpdates().SelfUpdate - ERROR");
                                Crashes.TrackError(ex);

                                Dialog.Show("Ошибка скачивания", ex.Message, false);
                                Environment.Exit(0);
                            }

                            // Returning leaves isDataLoaded false, so the splash never opens the
                            // main window; this process ends from extractProgress once the new
                            // files are in place.
                            return;
                        }

                        Analytics.TrackEvent("CheckUpdates().END");
                        isDataLoaded = true;
                    }
                    else
                    {
                        // Any body that does not deserialize to an API, such as a JSON null that
                        // yields a null result, ends the launcher.
                        Analytics.TrackEvent("CheckUpdates() - Invalid api.json response");
                        Dialog.Show("Ошибка", "Ошибка получения данных (api.json) для лаунчера из CDN", false);
                        Environment.Exit(0);
                    }
                }
                catch (HttpRequestException ex)
                {
                    // Отправляем информацию об исключении
                    Crashes.TrackError(ex);

                    _progressTimer.Stop();

                    // Событие - ошибка
                    Analytics.TrackEvent("CheckUpdates() - ERROR");
                    Dialog.Show("Ошибка", "Ошибка при выполнении HTTP запроса:\n" + ex.Message, false);

                    Environment.Exit(0);
                }
                catch (JsonException ex)
                {
                    // Отправляем информацию об исключении
                    Crashes.TrackError(ex);

                    _progressTimer.Stop();

                    // Событие - ошибка
                    Analytics.TrackEvent("CheckUpdates() - ERROR");
                    Dialog.Show("Ошибка", "Ошибка при получении JSON ответа в HTTP запросе:\n" + ex.Message, false);

                    Environment.Exit(0);
                }
            }
        }

        /*
         * Событие: Обработка события завершения скачивания файла
         */
        private void update_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Если это событие с ошибкой, тогда нет смысла идти дальше
            if (e.Error != null)
            {
                // Download errors are left to the catch around DownloadFileTaskAsync in
                // CheckUpdates, which shows the message and exits.
                return;
            }

            // Запускаем поток распаковки архива
            Analytics.TrackEvent("CheckUpdates().SelfUpdate < StartUnZip()");

            // Extraction runs on a worker task so the UI thread stays free to apply the arc
            // updates that extractProgress posts through the dispatcher.
            Task task = new(() =>
            {
                try
                {
                    startUnZip(DOWNLOADS_PATH + "\\update.zip", APP_PATH);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);

                    // Возвращаем прежний файл лаунчера, если новый не распаковался
                    if (!File.Exists(APP_PATH + "\\SyleVan.exe") && File.Exists(APP_PATH + "\\SyleVan.exe.delete"))
                    {
                        // startUnZip renames the exe before extracting, so a failure after the
                        // rename and before a new exe lands would leave no launcher; moving the
                        // .delete file back restores the old one.
                        File.Move(APP_PATH + "\\SyleVan.exe.delete", APP_PATH + "\\SyleVan.exe");
                    }

                    // The dialog needs the UI thread, so it is invoked from the worker task
                    // through the dispatcher, and the process ends after it.
                    Dispatcher.Invoke(delegate
                    {
                        Dialog.Show("Ошибка обновления", ex.Message, false);
                        Environment.Exit(0);
                    });
                }
            });
            task.Start();
        }

        /*
         * Событие: Обработка изменения прогресса загрузки файла архива с обновлением лаунчера
         */
        private void update_DownloadProgressChanged(object? sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = double.Parse(e.BytesReceived.ToString());
            double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
            // Bytes are mapped onto a 360 degree arc, e.g. 512 of 2048 bytes gives 0.25 × 360 =
            // 90. When the size is unknown, TotalBytesToReceive is -1, so the arc stays at 0.
            double percentage = totalBytes > 0 ? bytesIn / totalBytes * 360 : 0;
            // Truncation drops the fraction, e.g. 90.9 becomes 90. WebClient raises this event on
            // the UI thread it was started from, so progress can be set directly.
            progress.EndAngle = int.Parse(Math.Truncate(percentage).ToString());
        }


        /*
         * Общая функция для распаковки архива
         */
        private void startUnZip(string archive, string folder)
        {
            // Runs on the worker task from update_DownloadFileCompleted. The running exe is
            // renamed first so the archive's SyleVan.exe can be written in its place, and
            // OverwriteSilently replaces any other existing files without prompting.
            Analytics.TrackEvent("CheckUpdates().startUnZip().START");

            // Переименуем файл
            File.Move(folder + "\\SyleVan.exe", folder + "\\SyleVan.exe.delete");

            // Начинаем распаковку архива
            using (ZipFile zip = ZipFile.Read(archive))
            {
                // Событие - прогресс разархивации файлов
                zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(extractProgress);

                // Разархивируем и перезаписываем файлы
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /*
         * Событие: Прогресс разархивации файлов
         */
        private void extractProgress(object? sender, ExtractProgressEventArgs e)
        {
            // The zip library raises this on the extracting worker thread, so the work is posted
            // to the dispatcher. InvokeAsync does not wait, so extraction continues while the UI
            // catches up.
            Dispatcher.InvokeAsync(delegate
            {
                switch (e.EventType)
                {
                    case ZipProgressEventType.Extracting_BeforeExtractEntry:
                        // The arc is set from the entries done before each entry, e.g. 3 of 4
                        // gives ceil(0.75 × 360) = 270 degrees.
                        progress.EndAngle = (int)Math.Ceiling((double)e.EntriesExtracted / e.EntriesTotal * 360);
                        break;
                    case ZipProgressEventType.Extracting_AfterExtractAll:
                        Analytics.TrackEvent("CheckUpdates().startUnZip().END");

                        // Запускаем новую версию программы и заканчиваем этот процесс
                        ProcessStartInfo startInfo = new(APP_PATH + "\\SyleVan.exe")
                        {
                            UseShellExecute = true
                        };
                        // The new exe starts as a separate process before this one exits, and that
                        // exit releases the renamed old file for deletion on the next start.
                        Process.Start(startInfo);

                        Analytics.TrackEvent("CheckUpdates().END");
                        Environment.Exit(0);
                        break;
                    default:
                        break;
                }
            });
        }


        // Событие: Отображаем анимацию
        private void updateProgress(object? sender, EventArgs e)
        {
            // Если нет интернета - закрыть лаунчер
            if (!SyleVan.Utils.Utils.CheckNetworkConnection())
            {
                // Connectivity is checked on every tick, so losing the network during startup
                // stops the timer, closes the splash and shows the dialog.
                _progressTimer.Stop();
                Close();
                Dialog.Show("Ошибка", "Проверьте наличие интернете в ПК. Лаунчер не будет работать без интернета.", false);
                return;
            }

            // Продолжаем рисовать сплеш
            progress.EndAngle += 8;

            // EndAngle keeps growing until CheckUpdates sets isDataLoaded; the timer is then
            // stopped, so the handover runs once.
            if (isDataLoaded)
            {
                // Аналитика загрузки
                Analytics.TrackEvent("SplashScreen().END");

                _progressTimer.Stop();
                // The main window is shown before the splash closes.
                App.GetMainWindow().Show();
                Close();
            }
        }
    }
}
