using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace com.syrorel.log4unity
{
    /// <summary>
    /// Writes each event to UnityEngine.Debug by level: Warn as a warning, Error and Fatal as errors, the rest as logs.
    /// </summary>
    public class Unity3DAppender : AppenderSkeleton
    {
        public const string Pattern = "[%thread] %logger - %message%newline";

        /// <summary>
        /// Adds a new Unity3DAppender to the root logger and returns it.
        /// </summary>
        public static Unity3DAppender Install()
        {
            var appender = new Unity3DAppender {Name = nameof(Unity3DAppender), Layout = new PatternLayout(Pattern)};
            appender.ActivateOptions();
            ((Hierarchy) LogManager.GetRepository()).Root.AddAppender(appender);
            return appender;
        }

        protected override bool RequiresLayout => true;

        protected override void Append(LoggingEvent loggingEvent)
        {
            var level = loggingEvent.Level ?? Level.Debug;
            var type = level >= Level.Error ? LogType.Error : level >= Level.Warn ? LogType.Warning : LogType.Log;
            Write(type, RenderLoggingEvent(loggingEvent).TrimEnd());
        }

        /// <summary>
        /// Through Log4UnitySetup.DefaultHandle when it is set (Debug may be redirected into log4net, which
        /// would loop), else through UnityEngine.Debug.
        /// </summary>
        internal static void Write(LogType type, string text)
        {
            var handle = Log4UnitySetup.DefaultHandle;
            if (handle != null)
            {
                handle.LogFormat(type, null, "{0}", text);
                return;
            }

            switch (type)
            {
                case LogType.Error:
                    Debug.LogError(text);
                    break;
                case LogType.Warning:
                    Debug.LogWarning(text);
                    break;
                default:
                    Debug.Log(text);
                    break;
            }
        }
    }
}
