// Stands in for Unity's UnityEngine.Debug: writes messages to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, null);

        public static void Log(object message, Object context) => Write(LogType.Log, message, context);

        public static void LogWarning(object message) => Write(LogType.Warning, message, null);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);

        public static void LogError(object message) => Write(LogType.Error, message, null);

        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception, null);

        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception, context);

        private static void Write(LogType type, object message, Object context)
        {
            string text = message?.ToString() ?? "Null";
            string line = context?.name != null ? text + " (" + context.name + ")" : text;
            if (type == LogType.Log)
            {
                Console.Out.WriteLine(line);
            }
            else
            {
                Console.Error.WriteLine(type + ": " + line);
            }

            Application.RaiseLogMessage(text, type == LogType.Exception ? message.ToString() : string.Empty, type);
        }
    }
}
