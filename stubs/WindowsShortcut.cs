/*
 * Заглушка библиотеки WindowsShortcutFactory (её нет в реестре пакетов).
 * Ярлык .lnk пишется через оболочку Windows: COM-объект WScript.Shell.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsShortcutFactory
{
    public class WindowsShortcut : IDisposable
    {
        public string? Path { get; set; }
        public string? Description { get; set; }
        public string? WorkingDirectory { get; set; }

        private dynamic? shell;

        public void Save(string lnkPath)
        {
            shell ??= Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true)!)!;
            dynamic link = shell.CreateShortcut(lnkPath);
            try
            {
                link.TargetPath = Path ?? "";
                link.Description = Description ?? "";
                link.WorkingDirectory = WorkingDirectory ?? "";
                link.Save();
            }
            finally
            {
                Marshal.FinalReleaseComObject(link);
            }
        }

        public void Dispose()
        {
            if (shell != null)
            {
                Marshal.FinalReleaseComObject(shell);
                shell = null;
            }
        }
    }
}
