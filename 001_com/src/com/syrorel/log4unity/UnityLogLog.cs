using log4net.Util;
using UnityEngine;

namespace com.syrorel.log4unity
{
    /// <summary>
    /// Sends log4net's own messages (LogLog) to UnityEngine.Debug instead of the console.
    /// </summary>
    public static class UnityLogLog
    {
        /// <summary>
        /// Listens to LogLog once (a second call replaces the first) and stops LogLog writing to the console.
        /// </summary>
        public static void Reinstall()
        {
            LogLog.LogReceived -= OnLogReceived;
            LogLog.LogReceived += OnLogReceived;
            LogLog.EmitInternalMessages = false;
        }

        private static void OnLogReceived(object source, LogReceivedEventArgs e)
        {
            var logLog = e.LogLog;
            var prefix = logLog.Prefix ?? "";
            var type = prefix.Contains("ERROR") ? LogType.Error : prefix.Contains("WARN") ? LogType.Warning : LogType.Log;
            var text = prefix + logLog.Message;
            if (logLog.Exception != null) text += "\n" + logLog.Exception;
            Unity3DAppender.Write(type, text);
        }
    }
}
