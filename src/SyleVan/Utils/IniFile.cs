using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SyleVan.Utils
{
    /*
     * Файл настроек игры settings.ini: строки [section] и key=value
     */
    class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public string Read(string key, string section, bool defaultValue)
        {
            return Read(key, section, defaultValue.ToString());
        }

        public string Read(string key, string section, string defaultValue = "")
        {
            if (!File.Exists(path)) return defaultValue;

            string current = "";
            foreach (string line in File.ReadAllLines(path))
            {
                current = SectionOf(line) ?? current;
                if (IsKeyLine(line, key) && SameName(current, section))
                {
                    return line[(line.IndexOf('=') + 1)..].Trim();
                }
            }
            return defaultValue;
        }

        public void Write(string key, string value, string section)
        {
            List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new();

            // Ищем ключ в секции и конец секции
            string current = "";
            int end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                current = SectionOf(lines[i]) ?? current;
                if (!SameName(current, section)) continue;
                if (IsKeyLine(lines[i], key))
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(path, lines);
                    return;
                }
                if (lines[i].Trim() != "") end = i + 1;
            }

            // Нет секции - добавляем её в конец файла
            if (end < 0)
            {
                lines.Add("[" + section + "]");
                end = lines.Count;
            }
            lines.Insert(end, key + "=" + value);
            File.WriteAllLines(path, lines);
        }

        private static string? SectionOf(string line)
        {
            string text = line.Trim();
            return text.StartsWith("[") && text.EndsWith("]") ? text[1..^1].Trim() : null;
        }

        private static bool IsKeyLine(string line, string key)
        {
            int eq = line.IndexOf('=');
            return eq > 0 && SectionOf(line) == null && SameName(line[..eq].Trim(), key);
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
