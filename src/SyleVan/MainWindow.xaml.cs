/*
 * Runs the launcher's main window: it keeps the game folder up to date against a JSON file list,
 * launches the game, and shows the server's player count and recent wall posts. The window is its
 * own DataContext, so the bound properties below raise PropertyChanged, and some setters also
 * refresh derived properties such as the progress arc. checkGameUpdates compares the listed files
 * by presence and MD5 and queues the ones that differ. downloadGameFile fetches one file, and its
 * completion handler moves along downloadList using lastDownloaded. When the queue is done, the
 * check runs again with launching off. Settings are kept in settings.ini inside the game folder;
 * the nick and the game path are kept in the registry.
 */
using AlphaFS = Alphaleonis.Win32.Filesystem;
using SyleVan.Utils;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using SAMPQuery;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using VkNet;
using VkNet.Model;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace SyleVan
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            // Raises the event only when something is subscribed; the CallerMemberName default
            // fills in the calling property's name.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// 0 is the main page and 1 is settings; CurrentPage maps these to the window title.
        /// </summary>
        private int _currentPage = 0;
        private int currentMemorySetting = 2048;
        /// <summary>
        /// Shown until the first server response replaces it.
        /// </summary>
        private int _totalOnline = 1000;
        private string _statusText = "Последняя версия игры загружена. Приятной игры!";
        private bool _isDownloading = false;
        private int _downloadProgress = 0;
        private string _downloadSize = "";
        private string _downloadSpeed = "";
        private string _downloadText = "";
        /// <summary>
        /// Counts failed attempts for the file being downloaded; downloadGameFile compares it with
        /// 3 to decide when to stop retrying.
        /// </summary>
        private int errors = 0;

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                if (this._currentPage != value)
                {
                    // Only pages 0 and 1 have a title; any other value is stored and announced
                    // while the title stays as it was.
                    switch (value)
                    {
                        case 0:
                            this.Title = $"SyleVan Лаунчер";
                            break;
                        case 1:
                            this.Title = $"SyleVan Лаунчер | Настройки";
                            break;
                        default:
                            break;
                    }
                    this._currentPage = value;
                    OnPropertyChanged();
                }
            }
        }

        public string GamePath
        {
            get
            {
                // Read from the registry on every get, with Config.GAME_PATH as the default when
                // the value is absent, so there is no cached copy to keep in sync.
                return Registry.GetValue(Config.LORROREN_REGISTRY_KEY, "game_path", Config.GAME_PATH)!.ToString()!;
            }
            set
            {
                // Writing only on a change avoids both a registry write and a change notification
                // when the same folder is picked again.
                if (value != Registry.GetValue(Config.LORROREN_REGISTRY_KEY, "game_path", Config.GAME_PATH)!.ToString())
                {
                    Registry.SetValue(Config.LORROREN_REGISTRY_KEY, "game_path", value);
                    OnPropertyChanged();
                }
            }
        }

        public int CurrentMemorySetting
        {
            get => this.currentMemorySetting;
            set
            {
                if (this.currentMemorySetting != value)
                {
                    this.currentMemorySetting = value;
                    OnPropertyChanged();
                }
            }
        }
        public int totalOnline
        {
            get => this._totalOnline;
            set
            {
                if (this._totalOnline != value)
                {
                    this._totalOnline = value;
                    OnPropertyChanged();
                }
            }
        }
        public string StatusText
        {
            get => this._statusText;
            set
            {
                if (this._statusText != value)
                {
                    this._statusText = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsDownloading
        {
            get => this._isDownloading;
            set
            {
                if (this._isDownloading != value)
                {
                    this._isDownloading = value;
                    OnPropertyChanged();
                }
            }
        }
        public int DownloadProgress
        {
            get => this._downloadProgress;
            set
            {
                if (this._downloadProgress != value)
                {
                    this._downloadProgress = value;
                    OnPropertyChanged();
                    // The arc's setter ignores the value it is given and only raises its own
                    // notification; this is how the ring redraws whenever the percentage changes.
                    DownloadProgressArc = value;
                }
            }
        }
        public double DownloadProgressArc
        {
            // Maps 0–100 percent to degrees of a circle, rounding up; for example, 15% gives
            // ceil(54.0) = 54 and 33% gives ceil(118.8) = 119.
            get => Convert.ToInt32(Math.Ceiling((DownloadProgress / 100.0) * 360.0));
            set => OnPropertyChanged();
        }
        public string DownloadSizeAndSpeed
        {
            // Derived from the two backing properties; DownloadSize and DownloadSpeed assign to
            // this property only to fire its notification.
            get => DownloadSize + " (" + DownloadSpeed + ")";
            set => OnPropertyChanged();
        }
        public string DownloadText
        {
            get => this._downloadText;
            set
            {
                if (this._downloadText != value)
                {
                    this._downloadText = value;
                    OnPropertyChanged();
                }
            }
        }
        public string DownloadSize
        {
            get => this._downloadSize;
            set
            {
                if (this._downloadSize != value)
                {
                    this._downloadSize = value;
                    OnPropertyChanged();
                    DownloadSizeAndSpeed = value;
                }
            }
        }
        public string DownloadSpeed
        {
            get => this._downloadSpeed;
            set
            {
                if (this._downloadSpeed != value)
                {
                    this._downloadSpeed = value;
                    OnPropertyChanged();
                    DownloadSizeAndSpeed = value;
                }
            }
        }
        public ObservableCollection<Server> serversList { get; set; } = new();
        public ObservableCollection<News> newsList { get; set; } = new();
        /// <summary>
        /// Query object for the configured host and port, built once with the window.
        /// </summary>
        private SampQuery SampServerQuery = new SampQuery(Config.SERVER_DNS_ADDRESS + ":" + Config.SERVER_PORT);
        public ObservableCollection<string> downloadList { get; set; } = new();
        /// <summary>
        /// Index in downloadList of the file currently being fetched; -1 means no download has
        /// started from the current list.
        /// </summary>
        public int lastDownloaded = -1;
        /// <summary>
        /// Measures the current file's download time for the speed figure; it is started by
        /// downloadGameFile and reset after each file completes.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        System.Windows.Threading.DispatcherTimer onlineTimer;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;

            // Runs with exitOnError left true, so a failed first online request closes the
            // launcher.
            updateOnline();
            Object? nickName = Registry.GetValue(Config.LORROREN_REGISTRY_KEY, "nick", "");
            // Registry.GetValue returns null only when the key itself is missing, so this branch
            // creates the key; an existing key without a nick gives the "" default and takes the
            // else branch.
            if (nickName == null)
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true)!;
                key.CreateSubKey("SYLEVAN");
            }
            else
            {
                nick.Text = nickName.ToString();
            }

            Sentry.SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new Sentry.SentryUser
                {
                    Username = nickName?.ToString() ?? ""
                };
            });
            Microsoft.AppCenter.AppCenter.SetUserId(nickName?.ToString() ?? "");

            // Subscribing after the stored nick is put in the box keeps that initial assignment
            // from running nick_TextChanged through this subscription.
            this.nick.TextChanged += new TextChangedEventHandler(this.nick_TextChanged);
            if (!Utils.Utils.CheckNetworkConnection())
            {
                Dialog.Show("Ошибка", "отсутствует соединение с интернетом");
                Environment.Exit(0);
                return;
            }
            loadSettingsData();

            onlineTimer = new System.Windows.Threading.DispatcherTimer();
            // Polls every five seconds through updateOnline(false), so failures during polling are
            // recorded but do not end the process.
            onlineTimer.Interval = TimeSpan.FromSeconds(5);
            onlineTimer.Tick += new EventHandler(onlineTimer_Tick);
            onlineTimer.Start();

            loadNews(6);

            AlphaFS.DirectoryInfo dir = new(GamePath);
            if (!dir.Exists) dir.Create();
            int files = dir.GetFiles().Length;
            int folders = dir.GetDirectories().Length;
            // The check uses OR, so a folder that has files but no subfolders, or subfolders but
            // no files, also counts as needing the game files.
            if (files == 0 || folders == 0)
                StatusText = "Необходимо загрузить файлы игры!";
        }

        private void settingsSavePassword()
        {
            // Writes the password box text as-is to the login section each time it is called.
            IniFile ini = new IniFile(this.GamePath + "\\settings.ini");
            ini.Write("password", this.password.Text, "login");
        }

        private async void onlineTimer_Tick(object sender, EventArgs ea)
        {
            // Passes false so that a network or JSON failure during a timed poll returns quietly
            // instead of closing the window.
            updateOnline(false);
        }
        private async void updateOnline(bool exitOnError = true)
        {
            using (HttpClient client = new())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                try
                {
                    // get json file from url
                    object response = await client.GetFromJsonAsync(Config.API_LINK_SERVERS, typeof(Server));
                    // A null result, for example from a JSON body of null, is treated as missing
                    // data and shown as an error; it does not close the launcher.
                    Server? server = response as Server;
                    if (server != null)
                    {
                        // An offline server shows zero players instead of a stale count.
                        if (server.online == true)
                        {
                            totalOnline = server.numplayers;
                        }
                        else
                        {
                            totalOnline = 0;
                        }
                    }
                    else
                    {
                        Dialog.Show("Ошибка", "Ошибка получения данных об онлайне на сервере");
                    }
                }
                catch (HttpRequestException hre)
                {
                    Crashes.TrackError(hre);
                    // Сбой опроса онлайна по таймеру не закрывает лаунчер
                    if (!exitOnError) return;
                    // Reached only for the startup call; the error is reported, shown, and then
                    // the process exits.
                    Dialog.Show("Ошибка", "Ошибка при выполнении HTTP запроса:\n" + hre.Message);
                    Environment.Exit(0);
                    return;
                }
                catch (System.Text.Json.JsonException je)
                {
                    Crashes.TrackError(je);
                    // Сбой опроса онлайна по таймеру не закрывает лаунчер
                    if (!exitOnError) return;
                    Dialog.Show("Ошибка", "Ошибка при получении JSON ответа в HTTP запросе:\n" + je.Message);
                    Environment.Exit(0);
                    return;
                }
            }
        }

        /// <summary>
        /// Fetches the latest count posts from the configured wall with the configured access token
        /// and turns each unpinned one into a News card. Pinned posts are skipped, so fewer than
        /// count cards can appear.
        /// </summary>
        private async void loadNews(ulong count)
        {
            VkApi api = new();

            api.Authorize(new ApiAuthParams
            {
                AccessToken = Config.VK_API_ACCESS_TOKEN
            });

            // GetAsync VK News
            var getPosts = await api.Wall.GetAsync(new WallGetParams
            {
                Count = count,
                OwnerId = Config.VK_PUBLIC_ID
            });

            var posts = getPosts.WallPosts;
            for (int i = 0; i < posts.Count; i++)
            {
                if (posts[i].IsPinned != true)
                {
                    string[] lines = posts[i].Text.Split('\n');
                    string title = lines[0];
                    string content = "";
                    for (int j = 2; j < lines.Length; j++)
                    {
                        content += lines[j];
                    }
                    string imageSource = "";
                    string imageResult = posts[i].Attachment?.Instance.ToString() ?? "";
                    // If the attachment's text contains "photo", the first attachment is read as a
                    // Photo. Otherwise, text containing "@" gets the local banner and anything
                    // else leaves the image empty.
                    if (!imageResult.Contains("photo"))
                    {
                        if (imageResult.Contains("@"))
                        {
                            imageSource = "/Resources/news_test_banner.png";
                        }
                    }
                    else
                    {
                        Photo? photo = posts[i].Attachments[0].Instance as Photo;
                        if (photo != null)
                        {
                            // The last entry in Sizes is used as the picture URL.
                            imageSource = photo.Sizes[photo.Sizes.Count - 1].Url.ToString();
                        }
                        else
                        {
                            imageSource = "/Resources/news_test_banner.png";
                        }
                    }
                    // Formats as day.month | hours:minutes; for example, 5 March at 14:07 becomes
                    // "05.03 | 14:07".
                    string dateText = posts[i].Date.Value.ToString("dd.MM | HH:mm");
                    this.newsList.Add(new News(title, content, dateText, $"https://vk.com/wall{Config.VK_PUBLIC_ID}_{posts[i].Id}", imageSource));
                }
            }
            if (this.newsList.Count == 0)
                Dialog.Show("Ошибка", "Новости не обнаружены!");
        }

        /// <summary>
        /// Adds or removes the launcher's entry under the current user's Run key, which starts
        /// programs at sign-in.
        /// </summary>
        public void SetAutoload(bool set)
        {
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\", true);

            if (set)
            {
                // GetDirectoryName removes the trailing separator from BaseDirectory, so "C:\App\"
                // becomes "C:\App" and the stored value is "C:\App\SyleVan.exe".
                reg.SetValue("SyleVan", $@"{Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)}\SyleVan.exe");
            }
            else
            {
                // Passing false makes the delete a no-op when the entry does not exist.
                reg.DeleteValue("SyleVan", false);
            }

            reg.Close();
        }
        /// <summary>
        /// Verifies each file in the remote list and either starts the download queue or, when
        /// nothing is missing, launches the game (isStartGame true) or just reports that the game
        /// is current. A folder that did not exist is created and the method returns without
        /// checking.
        /// </summary>
        private async void checkGameUpdates(bool isStartGame = true)
        {
            AlphaFS.DirectoryInfo di = new(GamePath);
            if (!di.Exists)
            {
                AlphaFS.Directory.CreateDirectory(GamePath);
                return;
            }

            // The queue and its cursor start over on every check, so a rerun after downloads
            // builds a new list from what is still wrong on disk.
            downloadList.Clear();
            lastDownloaded = -1;

            DownloadText = "Проверка файлов игры...";
            IsDownloading = true;

            using (HttpClient client = new())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                try
                {
                    object response = await client.GetFromJsonAsync(Config.API_LINK + "files.json", typeof(List<GameFileData>));
                    List<GameFileData>? file = response as List<GameFileData>;
                    if (file != null)
                    {
                        int i = 0;
                        bool isUpdate = false;
                        // The loop runs one step past the last entry; that extra step, with i
                        // equal to file.Count, is where the decision to download, launch or report
                        // is made.
                        while (i < file.Count + 1)
                        {
                            if (i == file.Count)
                            {
                                IsDownloading = false;
                                if (isUpdate)
                                {
                                    // Only the first queued file is started here; each completion
                                    // event starts the next one.
                                    downloadGameFile(downloadList[0]);
                                    lastDownloaded = 0;
                                    // Clears the retry counter together with the queue cursor, so
                                    // a new queue starts with a full set of attempts.
                                    errors = 0;
                                    return;
                                }
                                else
                                {
                                    isUpdate = false;
                                    if (!isStartGame)
                                    {
                                        StatusText = "Последняя версия игры загружена. Приятной игры!";
                                        return;
                                    }
                                    DownloadSize = "";
                                    DownloadText = "Подготовка игры... 1";
                                    SampServerQuery.GetServerInfo();
                                    Task.WaitAll(Task.Delay(500));
                                    DownloadText = "Запуск игры...";
                                    try
                                    {
                                        string userName = Registry.GetValue(Config.LORROREN_REGISTRY_KEY, "nick", "").ToString();
                                        // Removes whitespace and double quotes so the nick passes
                                        // as a single argument; for example, 'My "Nick"' becomes
                                        // MyNick.
                                        userName = new string(userName.Where(c => !char.IsWhiteSpace(c) && c != '"').ToArray());
                                        string exePath = $@"{GamePath}\gta_sa.exe";
                                        string arguments = $"-c -h {Config.SERVER_DNS_ADDRESS} -p {Config.SERVER_PORT} -n {userName} -ariesamp";
                                        ProcessStartInfo psi = new ProcessStartInfo
                                        {
                                            FileName = exePath,
                                            Arguments = arguments,
                                            UseShellExecute = false,
                                            WorkingDirectory = Path.GetDirectoryName(exePath)
                                        };
                                        try
                                        {
                                            Process.Start(psi);
                                        }
                                        catch (Exception e)
                                        {
                                            Crashes.TrackError(e);
                                            Dialog.Show("Ошибка запуска", e.Message ?? "");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Crashes.TrackError(e);
                                        Dialog.Show("Ошибка запуска", e.Message ?? "");
                                    }
                                    return;
                                }
                            }
                            // Entries whose path resolves outside the game folder are skipped but
                            // still count toward the progress.
                            if (!IsInsideGamePath(file[i].path))
                            {
                                // Progress is the number of entries processed so far as a
                                // percentage, rounded up; with 7 entries, the first one gives
                                // ceil(14.28) = 15.
                                DownloadProgress = Convert.ToInt32(Math.Ceiling(((double)++i / file.Count) * 100.0));
                                continue;
                            }

                            var path = (GamePath + file[i].path).Replace("/", "\\");

                            string sum = file[i].md5;
                            DownloadSize = file[i].path;
                            // An empty md5 in the list means the file only has to exist; otherwise
                            // its hash must match.
                            if (AlphaFS.File.Exists(path) && (sum == "" || await Utils.Utils.CheckMD5(sum, path)))
                            {
                                DownloadProgress = Convert.ToInt32(Math.Ceiling(((double)++i / file.Count) * 100.0));
                                continue;
                            }

                            // When a file whose path contains "cef" needs fetching and the cef
                            // folder exists, the whole folder is emptied and removed and the check
                            // starts over without launching. On that rerun every cef entry is
                            // missing and gets queued.
                            if (file[i].path.Contains("cef"))
                            {
                                string cef = GamePath + @"\cef\";
                                if (AlphaFS.Directory.Exists(cef))
                                {
                                    DeleteAllFilesOnDirectory(cef);
                                    AlphaFS.Directory.Delete(cef);
                                    checkGameUpdates(false);
                                    return;
                                }
                            }

                            // Reaching this point means the file is missing or its hash differs,
                            // so it goes into the queue.
                            downloadList.Add(file[i].path);
                            isUpdate = true;
                            DownloadProgress = Convert.ToInt32(Math.Ceiling(((double)++i / file.Count) * 100.0));
                        }
                    }
                    else
                    {
                        Dialog.Show("Ошибка", "Ошибка получения данных (files.json) о файлах игры в CDN");
                        return;
                    }
                }
                catch (HttpRequestException hre)
                {
                    Crashes.TrackError(hre);
                    Dialog.Show("Ошибка", "Ошибка при выполнении HTTP запроса:\n" + hre.Message);
                    Environment.Exit(0);
                    return;
                }
                catch (System.Text.Json.JsonException je)
                {
                    Crashes.TrackError(je);
                    Dialog.Show("Ошибка", "Ошибка при получении JSON ответа в HTTP запросе:\n" + je.Message);
                    Environment.Exit(0);
                    return;
                }
            }
        }
        /// <summary>
        /// Resolves both paths fully, which collapses any ".." segments, and then requires the
        /// result to start with the game folder plus a separator. For example, with folder C:\Game,
        /// "../x.dll" resolves to C:\x.dll and is rejected. The trailing separator keeps C:\Game2
        /// from passing as inside C:\Game.
        /// </summary>
        private bool IsInsideGamePath(string relativePath)
        {
            try
            {
                string basePath = System.IO.Path.GetFullPath(GamePath);
                string prefix = basePath.EndsWith("\\") ? basePath : basePath + "\\";
                string fullPath = System.IO.Path.GetFullPath((GamePath + "\\" + relativePath).Replace("/", "\\"));
                return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path that cannot be resolved, for example one with invalid characters, is
                // treated as outside.
                return false;
            }
        }
        private void checkGameUpdatesProgress_Tick(object sender, EventArgs e)
        {
            // Each tick adds one percentage point; through the setter, the arc follows.
            DownloadProgress += 1;
        }
        /// <summary>
        /// Downloads one relative path into the game folder and retries on a WebException. The
        /// counter allows the first attempt plus three retries: the fourth failure finds errors at
        /// 3, shows the error, resets the counter and stops.
        /// </summary>
        private async void downloadGameFile(string path)
        {
            using WebClient webClient = new();

            AlphaFS.Directory.CreateDirectory(Config.DOWNLOADS_PATH);
            // If a file stands where the target's parent folder has to go, it is deleted so the
            // folder can be created.
            if (!new AlphaFS.DirectoryInfo(GamePath + "\\" + path).Exists)
            {
                string fileDirectory = Path.GetDirectoryName(GamePath + "\\" + path);
                if (AlphaFS.File.Exists(fileDirectory))
                {
                    AlphaFS.File.Delete(fileDirectory);
                }
                AlphaFS.Directory.CreateDirectory(fileDirectory);
            }

            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadGame_DownloadProgressChanged);
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(downloadGame_DownloadFileCompleted);

            DownloadText = "Скачивание файлов игры...";
            IsDownloading = true;


            // Started only if not already running; the completion handler resets it, so the speed
            // is measured per file.
            if (!this.sw.IsRunning)
                this.sw.Start();

            // Collapses every doubled slash, including one where API_LINK ends in '/' and "/game/"
            // begins. The second Replace then restores the scheme's "//", which the first one also
            // collapsed.
            string link = (Config.API_LINK + "/game/" + path).Replace("//", "/").Replace("https:/", "https://");
            try
            {
                await webClient.DownloadFileTaskAsync(new Uri(link), GamePath + "\\" + path);
            }
            catch (WebException e)
            {
                if (errors == 3)
                {
                    Dialog.Show("Ошибка скачивания", $"ссылка: {link} | {e.Message} | {e.Source} | {e.InnerException} | {e.StackTrace} {e.HelpLink}");
                    errors = 0;
                    return;
                }
                errors++;
                downloadGameFile(path);
            }
        }
        /// <summary>
        /// Updates the taskbar, the percentage and the size and speed text for the file being
        /// downloaded; during downloads, DownloadProgress is this per-file percentage.
        /// </summary>
        private void downloadGame_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = double.Parse(e.BytesReceived.ToString());
            double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
            // When the total size is unknown, TotalBytesToReceive is not positive and the
            // percentage stays 0 instead of dividing by it.
            double percentage = totalBytes > 0 ? bytesIn / totalBytes * 100 : 0;

            // Average speed since the stopwatch started; for example, 5,000,000 bytes after 2
            // seconds gives 2,500,000 bytes per second.
            long speed = (long)(Convert.ToDouble(e.BytesReceived) / this.sw.Elapsed.TotalSeconds);

            // The taskbar expects 0 to 1, so 25% becomes 0.25.
            this.TaskbarItemInfo.ProgressValue = percentage / 100;
            DownloadProgress = int.Parse(Math.Truncate(percentage).ToString());
            DownloadSize = Utils.Utils.FormatFileSize(e.BytesReceived) + " из " + Utils.Utils.FormatFileSize(e.TotalBytesToReceive);
            DownloadSpeed = Utils.Utils.FormatFileSize(speed) + "/сек";
        }
        private void downloadGame_DownloadFileCompleted(object? sender, AsyncCompletedEventArgs e)
        {
            // A failed file stops the queue from advancing here; retrying is left to the catch
            // block in downloadGameFile.
            if (e.Error != null)
            {
                IsDownloading = false;
                return;
            }
            this.sw.Reset();
            // Moves to the next queued path until the cursor reaches the last index. With three
            // queued files, the cursor goes 0, 1, 2, and completion of index 2 triggers a fresh
            // check.
            if (this.lastDownloaded != this.downloadList.Count - 1)
            {
                if (this.downloadList.Count > 0)
                {
                    this.downloadGameFile(this.downloadList[++this.lastDownloaded]);
                }
                return;
            }

            // The recheck passes false, so after downloads it reports the game as current instead
            // of launching it.
            this.checkGameUpdates(false);
        }

        /// <summary>
        /// Shared by the checked and unchecked events. It finds which toggle sent the event and
        /// writes its IsChecked text ("True" or "False") under that toggle's key and section.
        /// </summary>
        private void SettingsToggleButtonsOnChecked(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = sender as ToggleButton;
            IniFile ini = new IniFile(this.GamePath + "\\settings.ini");
            if (toggleButton == fatDisplayTB)
            {
                ini.Write("fat_display", toggleButton!.IsChecked.ToString(), "other");
            }
            else if (toggleButton == weakpcTB)
            {
                ini.Write("weakpc", toggleButton!.IsChecked.ToString(), "other");
            }
            else if (toggleButton == preloadTB)
            {
                ini.Write("preload", toggleButton!.IsChecked.ToString(), "other");
            }
            else if (toggleButton == graphicsTB)
            {
                ini.Write("graphics", toggleButton!.IsChecked.ToString(), "other");
                string graphicsFilesPath = GamePath + "\\graphics\\";
                // Turning graphics on copies the contents of the graphics subfolder over the game
                // folder.
                if (toggleButton!.IsChecked.ToString() == "True" && AlphaFS.Directory.Exists(graphicsFilesPath))
                {
                    AlphaFS.Directory.Copy(graphicsFilesPath, GamePath, AlphaFS.CopyOptions.None);
                    Dialog.Show("Успешно", "Улучшенная графика включена");
                }
                if (toggleButton!.IsChecked.ToString() == "False" && AlphaFS.Directory.Exists(graphicsFilesPath))
                {
                    // Turning graphics off deletes from the game folder each file named like a
                    // top-level file in the graphics folder; a file that cannot be deleted is
                    // reported and the loop continues.
                    string[] files = AlphaFS.Directory.GetFiles(graphicsFilesPath);
                    foreach (var file in files)
                    {
                        var fileName = AlphaFS.Path.GetFileName(file);
                        var deltargetFilePath = AlphaFS.Path.Combine(new string[] { this.GamePath, fileName });
                        if (AlphaFS.File.Exists(deltargetFilePath))
                        {
                            try
                            {
                                AlphaFS.File.Delete(deltargetFilePath);
                            }
                            catch(Exception ex)
                            {
                                Dialog.Show("Ошибка", "Возникла ошибка при удалении файла\n:" + ex.Message);
                            }
                        }
                    }
                    Dialog.Show("Успешно", "Улучшенная графика отключена");
                    return;
                }
            }
            else if (toggleButton == autologinTB)
            {
                ini.Write("auto_login", toggleButton!.IsChecked.ToString(), "login");
            }
            else if (toggleButton == autoclearTB)
            {
                ini.Write("auto_clear", toggleButton!.IsChecked.ToString(), "other");
            }
            else if (toggleButton == startInWindowTB)
            {
                ini.Write("start_in_window", toggleButton!.IsChecked.ToString(), "gui");
            }
            else if (toggleButton == seasonsTB)
            {
                ini.Write("seasons", toggleButton!.IsChecked.ToString(), "other");
            }
        }
        /// <summary>
        /// Unchecking uses the same writes, since the stored value is read back from IsChecked.
        /// </summary>
        private void SettingsToggleButtonsOnUnChecked(object sender, RoutedEventArgs e)
        {
            SettingsToggleButtonsOnChecked(sender, e);
        }

        private void loadSettingsData()
        {
            // Reads values back from the same settings.ini that the toggle handlers write to;
            // missing toggle keys use the false default and a missing ram value shows 4096.
            var GameIni = new IniFile(this.GamePath + "\\settings.ini");
            password.Text = GameIni.Read("password", "login");
            ram.Text = GameIni.Read("ram", "other", "4096");

            fatDisplayTB.IsChecked = Boolean.Parse(GameIni.Read("fat_display", "other", false));
            weakpcTB.IsChecked = Boolean.Parse(GameIni.Read("weakpc", "other", false));
            preloadTB.IsChecked = Boolean.Parse(GameIni.Read("preload", "other", false));
            graphicsTB.IsChecked = Boolean.Parse(GameIni.Read("graphics", "other", false));
            autologinTB.IsChecked = Boolean.Parse(GameIni.Read("auto_login", "login", false));
            autoclearTB.IsChecked = Boolean.Parse(GameIni.Read("auto_clear", "other", false));
            startInWindowTB.IsChecked = Boolean.Parse(GameIni.Read("start_in_window", "gui", false));
            seasonsTB.IsChecked = Boolean.Parse(GameIni.Read("seasons", "other", false));
        }

        /// <summary>
        /// Runs on every edit, so the registry nick and the user shown in crash and analytics
        /// reports track each keystroke.
        /// </summary>
        private void nick_TextChanged(object sender, TextChangedEventArgs e)
        {
            Registry.SetValue(Config.LORROREN_REGISTRY_KEY, "nick", this.nick.Text);

            Microsoft.AppCenter.AppCenter.SetUserId(this.nick.Text);

            Sentry.SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new Sentry.SentryUser
                {
                    Username = this.nick.Text
                };
            });
        }
        /// <summary>
        /// Saves the password only when Enter is released in the box.
        /// </summary>
        private void password_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                settingsSavePassword();
            }
        }
        private void nick_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // если кнопка которую нажал пользователь это Enter, то выполнить данный код
            if (e.Key == Key.Enter)
            {
                // Same writes as nick_TextChanged, repeated when Enter is pressed.
                Registry.SetValue(Config.LORROREN_REGISTRY_KEY, "nick", this.nick.Text);

                Microsoft.AppCenter.AppCenter.SetUserId(this.nick.Text);

                Sentry.SentrySdk.ConfigureScope(scope =>
                {
                    scope.User = new Sentry.SentryUser
                    {
                        Username = this.nick.Text
                    };
                });
            }
        }

        private void SettingsProblemButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo("https://community.example/support")
            {
                UseShellExecute = true,
            };
            Process.Start(psi);
        }
        /// <summary>
        /// Opens the game folder in Explorer.
        /// </summary>
        private void GamePath_Open_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", GamePath);
        }
        private void GamePath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new();
            folderDialog.Description = "Выбор папки для установки игры";
            folderDialog.InitialDirectory = GamePath;
            folderDialog.ShowNewFolderButton = true;

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string text = folderDialog.SelectedPath;
                // Only the exact string C:\ is refused; any other selected folder becomes the game
                // path and is saved to the registry.
                if (text == @"C:\")
                {
                    Dialog.Show("Ошибка", "Эту папку выбрать нельзя");
                    return;
                }
                else
                {
                    GamePath = text;
                }
            }
        }
        private void GamePath_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Clears the clipboard before putting the game path on it as text.
            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetText(GamePath);
        }
        private void closeSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CurrentPage = 0;
        }
        private void ram_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // если кнопка которую нажал пользователь это Enter, то выполнить данный код
            if (e.Key == Key.Enter)
            {
                var GameIni = new IniFile(this.GamePath + "\\settings.ini");
                // Stores the box text as typed when Enter is pressed.
                GameIni.Write("ram", this.ram.Text, "other");
            }
        }

        private void checkFiles_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while a check or download is running, so two update passes cannot share
            // downloadList.
            if (IsDownloading) return;

            this.CurrentPage = 0;
            checkGameUpdates(false);
        }

        /// <summary>
        /// Empties a folder but keeps the folder itself: subfolders are removed recursively, then
        /// top-level files. A failure on one entry is shown and the rest are still processed; only
        /// folder failures are sent to crash reporting.
        /// </summary>
        private void DeleteAllFilesOnDirectory(string directoryPath)
        {
            AlphaFS.DirectoryInfo directoryInfo = new AlphaFS.DirectoryInfo(directoryPath);
            foreach (AlphaFS.DirectoryInfo dir in directoryInfo.GetDirectories()) {
                try
                {
                    dir.Delete(true);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Dialog.Show("Ошибка", "Ошибка при удалении папки с файлами игры:\n" + ex.Message);
                }
            }
            foreach (AlphaFS.FileInfo file in directoryInfo.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    Dialog.Show("Ошибка", "Ошибка при удалении файла игры:\n" + ex.Message);
                }
            }
        }

        private void reinstallGame_Click(object sender, RoutedEventArgs e)
        {
            if (IsDownloading) return;

            // The dialog returns a nullable bool, and only an explicit true goes on to delete.
            Boolean? result = Dialog.Show("Нужно подтверждение", "Ты действительно хочешь переустановить игру?", true);
            if (result == true)
            {
                AlphaFS.DirectoryInfo di = new(GamePath);
                // If the game folder does not exist, confirming does nothing.
                if (di.Exists)
                {
                    DeleteAllFilesOnDirectory(GamePath);
                    this.CurrentPage = 0;
                    // After the folder is emptied, every listed file counts as missing and is
                    // queued again; false keeps the game from launching afterwards.
                    checkGameUpdates(false);

                    return;
                }
            }
        }

        private void play_Click(object sender, RoutedEventArgs e)
        {
            if (IsDownloading) return;

            // Uses the default isStartGame, so the game starts right away if nothing needs
            // downloading; if files are queued, no launch happens after the downloads finish.
            checkGameUpdates();
        }
        private void playOnPhone_Click(object sender, RoutedEventArgs e)
        {
            // A blank nick leaves out the nickname parameter. Otherwise it is escaped with
            // EscapeDataString, so a space becomes %20 and '&' cannot split the query.
            ProcessStartInfo psi = new ProcessStartInfo(string.IsNullOrWhiteSpace(nick.Text) ? Config.api.urlSite + $"?from=launcher&installId={App.installId}" : Config.api.urlSite + $"?nickname={Uri.EscapeDataString(this.nick.Text)}&from=launcher&installId={App.installId}")
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void site_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(string.IsNullOrWhiteSpace(nick.Text) ? Config.api.urlSite + $"?from=launcher&installId={App.installId}" : Config.api.urlSite + $"?nickname={Uri.EscapeDataString(this.nick.Text)}&from=launcher&installId={App.installId}")
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void forum_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Config.api.urlForum)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void donate_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(string.IsNullOrWhiteSpace(nick.Text) ? Config.api.urlDonate + $"?from=launcher&installId={App.installId}" : Config.api.urlDonate + $"?nickname={Uri.EscapeDataString(this.nick.Text)}&from=launcher&installId={App.installId}")
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void chatVK_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Config.api.urlChatVK)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void chatTelegram_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Config.api.urlChatTG)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void telegram_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Config.api.urlTG)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void vk_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Config.api.urlVK)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void youtube_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Config.api.urlYT)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
        }
        private void settings_Click(object sender, RoutedEventArgs e)
        {
            this.CurrentPage = 1;
        }
        private void onButtonMinimizeClick(object sender, RoutedEventArgs e)
        {
            App.Minimize();
        }
        private void exit_Click(object sender, RoutedEventArgs e)
        {
            // While downloading, the window is hidden and a three-second tray balloon is shown
            // instead of closing, so the queue keeps running.
            if (this.IsDownloading) {
                App.nIcon.ShowBalloonTip(3000, "Информация", "Установка игры продолжается...", System.Windows.Forms.ToolTipIcon.Info);
                this.Hide();
            } else
                App.Close();
        }
        
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Saves the password on every left press in the window, then starts a drag.
            settingsSavePassword();
            // DragMove throws if the left button is not down, so it is called only while it is
            // pressed.
            if (System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void newsMore_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as Button;
            for (int i = 0; i < this.newsList.Count; i++)
            {
                // Finds the list entry that matches the clicked button's DataContext; a link
                // without "http" is refused.
                if (item!.DataContext as News == this.newsList[i])
                {
                    string link = this.newsList[i].Link;
                    if (!link.Contains("http"))
                    {
                        Dialog.Show("Ошибка", "Некорректная ссылка");
                        return;
                    }
                    ProcessStartInfo psi = new ProcessStartInfo(link)
                    {
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
            }
        }

        private void newsArrowLeftOnClicked(object sender, RoutedEventArgs e)
        {
            this.newsScrollViewer.PageLeft();
        }

        private void newsArrowRightOnClicked(object sender, RoutedEventArgs e)
        {
            this.newsScrollViewer.PageRight();
        }

        private void newsScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta (wheel up) scrolls the news left, and any other value scrolls
            // right.
            if(e.Delta > 0)
            {
                this.newsScrollViewer.LineLeft();
            } else
            {
                this.newsScrollViewer.LineRight();
            }
            // Marking the event handled stops the ScrollViewer's default vertical wheel scrolling.
            e.Handled = true;
        }

        private void SettingsOnMemoryClicked(object sender, RoutedEventArgs e)
        {
            // The button's text is its memory size; text that is not one of the four listed values
            // leaves the setting unchanged.
            var value = (sender as Button)!.Content as string;
            switch(value)
            {
                case "1024":
                    this.CurrentMemorySetting = 1024;
                    break;
                case "2048":
                    this.CurrentMemorySetting = 2048;
                    break;
                case "3072":
                    this.CurrentMemorySetting = 3072;
                    break;
                case "4096":
                    this.CurrentMemorySetting = 4096;
                    break;
            }
        }
    }
}
