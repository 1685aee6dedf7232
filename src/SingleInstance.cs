using System;
using System.Threading;
using System.Windows;

/*
 * Запуск только одной копии приложения
 */
public static class SingleInstance
{
    private static EventWaitHandle? eventWaitHandle;

    public static void Make(SingleInstanceModes mode)
    {
        string name = (mode == SingleInstanceModes.ForEveryUser ? "Global\\" : "Local\\") + "SyleVan.SingleInstance";
        eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, name, out bool createdNew);

        // Копия уже запущена: просим её показать окно и выходим
        if (!createdNew)
        {
            eventWaitHandle.Set();
            Environment.Exit(0);
        }

        // Первая копия: по сигналу показываем главное окно
        ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, (state, timedOut) =>
        {
            Application.Current.Dispatcher.BeginInvoke(SyleVan.App.ShowMainWindow);
        }, null, Timeout.Infinite, false);
    }
}
