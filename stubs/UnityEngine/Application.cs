// Stands in for Unity's UnityEngine.Application: platform, product name and version of the running program, and the log event.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string productName => EntryAssembly().Name;

        public static string version => EntryAssembly().Version?.ToString() ?? "0.0";

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        private static AssemblyName EntryAssembly()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName();
        }
    }
}
