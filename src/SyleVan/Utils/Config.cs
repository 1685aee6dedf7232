/*
 * Holds the launcher's shared settings as static fields: server and CDN addresses, paths derived
 * from the executable's folder, and the API record for the CDN's api.json, which CheckUpdates
 * stores in api.
 */
using System;
using System.IO;
using static SyleVan.Utils.Config;

namespace SyleVan.Utils
{
    class Config
    {
        /*
         * Публичные настройки клиента
         */
        public static readonly string LORROREN_REGISTRY_KEY = "HKEY_CURRENT_USER\\SOFTWARE\\SYLEVAN";
        public static readonly string SERVER_DNS_ADDRESS = "s1.game-server.example";
        public static readonly string SERVER_PORT = "7777";
        public static readonly string API_LINK = "https://cdn.launcher.example/PC/";
        /// <summary>
        /// Static initializers run in textual order, so this string is built from the server
        /// address and port declared above it; placed before them, it would embed empty text in
        /// their place.
        /// </summary>
        public static readonly string API_LINK_SERVERS = $"https://monitoring.launcher.example/servers/monitoring?host={SERVER_DNS_ADDRESS}&port={SERVER_PORT}";
        public static readonly string VK_API_ACCESS_TOKEN = "YOUR_VK_API_ACCESS_TOKEN";
        public static readonly long VK_PUBLIC_ID = 0;
        /// <summary>
        /// Not readonly, so other code can reassign the game folder at runtime.
        /// </summary>
        public static string GAME_PATH = @"C:\Games\SyleVan Client\";

        // Папка с исходниками лаунчера
        public static readonly string APP_PATH = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
        // Папка для скачивания файлов лаунчера
        public static readonly string DOWNLOADS_PATH = APP_PATH + "\\downloads\\";

        /*
         * API ответ из CDN
         */
        public record API(
            string version,
            string urlGame,
            string urlLauncher,
            string urlSite,
            string urlForum,
            string urlDonate,
            string urlYT,
            string urlVK,
            string urlTG,
            string urlChatVK,
            string urlChatTG);

        /// <summary>
        /// Null until CheckUpdates stores a parsed response.
        /// </summary>
        public static API? api;
    }
}
