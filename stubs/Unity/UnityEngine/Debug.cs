// Stand-in for UnityEngine.Debug and its logger: the default handler writes to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Debug's calls go straight to the handler, which prints "[type] message" to standard output
    /// for Log and to standard error for the other types; unlike Unity's Logger, this one has no
    /// logEnabled or filterLogType check.
    /// </summary>
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    /// <summary>The player's default handler: writes to the console.</summary>
    public sealed class DebugLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            var text = args == null || args.Length == 0 ? format : string.Format(format, args);
            (logType == LogType.Log ? Console.Out : Console.Error).WriteLine($"[{logType}] {text}");
        }

        public void LogException(Exception exception, Object context) =>
            Console.Error.WriteLine($"[{LogType.Exception}] {exception}");
    }

    public class Logger
    {
        public ILogHandler logHandler { get; set; }
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger(new DebugLogHandler());

        static void Write(LogType type, object message) =>
            unityLogger.logHandler.LogFormat(type, null, "{0}", message);

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => unityLogger.logHandler.LogException(exception, null);
    }
}
