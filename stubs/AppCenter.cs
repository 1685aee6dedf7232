/*
 * Заглушка библиотек Microsoft.AppCenter, .Analytics и .Crashes (их нет в реестре пакетов).
 * Сервис аналитики и отчётов об ошибках не воссоздаётся: каждый вызов пишет одну строку в System.Diagnostics.Trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void SetUserId(string userId)
        {
            Trace.WriteLine($"AppCenter.SetUserId: {userId}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            Trace.WriteLine($"Analytics.TrackEvent: {name}");
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties)
        {
            Trace.WriteLine($"Analytics.TrackEvent: {name} {string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Trace.WriteLine($"Crashes.TrackError: {exception.GetType().Name}: {exception.Message}");
        }
    }
}
