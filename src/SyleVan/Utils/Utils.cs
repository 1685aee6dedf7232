/*
 * Static helpers used across the launcher: a wininet-based connectivity check polled by the splash
 * timer, an MD5 comparison of a file against an expected hex digest, and a byte-count formatter
 * that picks a binary unit.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SyleVan.Utils
{
    class Utils
    {
        /*
         * Проверка наличия интернета
         */
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool CheckNetworkConnection()
        {
            // Returns the API's connected flag; the state flags in the out parameter are
            // discarded.
            return InternetGetConnectedState(out _, 0);
        }

        /*
         * MD5 хеширование файла
         */
        public static async Task<bool> CheckMD5(string hash, string path)
        {
            // BitConverter yields dashed uppercase hex, so the dashes are stripped and both sides
            // lowercased, and a digest in any letter case matches. A missing file shows a dialog
            // and returns false, while other I/O errors propagate.
            try
            {
                using MD5 md5 = MD5.Create();
                using FileStream stream = File.OpenRead(path);
                // Сравнение хешей файлов на клиенте и сервере
                if (BitConverter.ToString(await md5.ComputeHashAsync(stream)).Replace("-", string.Empty).ToLowerInvariant() == hash.ToLowerInvariant())
                {
                    return true;
                }

                return false;
            }
            catch (FileNotFoundException ex)
            {
                Dialog.Show("Ошибка", ex.Message, false);
                return false;
            }
        }

        /*
         * Хелпер для форматирования file sizes
         */

        public static string FormatFileSize(long value, int decimalPlaces = 1)
        {
            if (decimalPlaces < 0) { throw new ArgumentOutOfRangeException(nameof(decimalPlaces)); }
            // A negative size is formatted by its absolute value with a minus sign in front.
            if (value < 0) { return "-" + FormatFileSize(-value, decimalPlaces); }
            // Zero is handled on its own because the logarithm of zero is not finite.
            if (value == 0) { return string.Format("{0:n" + decimalPlaces + "} байтов", 0); }

            // The base-1024 logarithm, truncated, gives the unit index, e.g. 2,000,000 bytes: log
            // ≈ 2.09, so mag is 2, and 2,000,000 / 1,048,576 ≈ 1.9 МБ.
            int mag = (int)Math.Log(value, 1024);
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            // сделать корректировки, когда достигнет предел
            // напр. если значение = 2000 КБ   затем форматировать как 2 МБ  вместо  2000 КБ
            if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
            {
                // E.g. 1,048,000 bytes gives mag 1 and 1023.4 КБ; that reaches 1000, so it becomes
                // 0.999 and prints as 1.0 МБ.
                mag += 1;
                adjustedSize /= 1024;
            }

            return string.Format("{0:n" + decimalPlaces + "} {1}",
                adjustedSize,
                SizeSuffixes[mag]);
        }

        static readonly string[] SizeSuffixes = { "байтов", "КБ", "МБ", "ГБ", "ТБ", "ПБ", "EB", "ZB", "YB" };
    }
}
