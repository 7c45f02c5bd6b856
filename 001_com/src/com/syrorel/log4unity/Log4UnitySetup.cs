using System.Collections.Generic;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace com.syrorel.log4unity
{
    /// <summary>
    /// after use unity3d as log output debug, if you first log by log4net(repository have no init),then clear your origin(laster) log output
    /// </summary>
    public class Log4UnitySetup
    {
        /// <summary>
        /// first initilise unity3d log system Debug
        /// 该通过值为空可以判断 该库尚没有初始化,避免重复初始化, 包括XMLlogger().
        /// 通常Setup函数只被调用一次. 不排除被重复调用的可能.
        /// </summary>
        public static ILogHandler DefaultHandle { get; private set; }

        public static void Setup(string loghost)
        {
            if (loghost == null) return;
            if (DefaultHandle == null)
            {
                var handlerTypeName = Debug.unityLogger.logHandler.GetType().FullName;
                if (handlerTypeName == "UnityEngine.DebugLogHandler")
                {
                    DefaultHandle = Debug.unityLogger.logHandler;
                }
            }

            LogManager.Shutdown();
            LogManager.ResetConfiguration();
            UnityLogLog.Reinstall();
            LogLog.InternalDebugging = false;
            //init log4net
            //the old log caches remove if "logs = new List<LogLog>();".
            //Because the log only works after the log framework have been init. The logs before init have been cached.
            //So it wants repair of manual.
            using (new LogLog.LogReceivedAdapter(new List<LogLog>()))
            {
                SyrorelDefaultRenderer.Install();

                #region log4net-全局唯一的配置

                //全局一次的配置在使用该库时,会作为第一个调用的函数启动,所有的Logger工作之前. 任何清理(比如Clear()仓库Appender)全局日志配置的操作都将失效.
                var h = (Hierarchy) LogManager.GetRepository();

                //使UnityEngine.Debug.Log与log4net联通
                var unity3dAppender = Unity3DAppender.Install();
                var levelFilter = new LevelRangeFilter() {LevelMin = Level.All, LevelMax = Level.Off};
                unity3dAppender.AddFilter(levelFilter);

                //REMOTE输出至 udp
                XMLUdpAppender.Install(loghost);

                //ROOT对象的配置
                h.Root.Level = Level.All;

                h.Configured = true;

                #endregion
            }

            //init over
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType).Debug("Log4net Init over！");
        }

        public static void AddRollingFileAppender()
        {
            var rollingFileAppender = new RollingFileAppender();
            rollingFileAppender.AppendToFile = false;
            rollingFileAppender.File = System.IO.Path.Combine(Application.persistentDataPath, "Logs", "EventsLog.log");
            var layout = new PatternLayout()
            {
                ConversionPattern = "%timestamp [%thread] %level %logger %ndc - %message%newline"
            };
            layout.ActivateOptions();
            rollingFileAppender.Layout = layout;
            rollingFileAppender.MaxSizeRollBackups = 5;
            rollingFileAppender.MaximumFileSize = "1GB";
            rollingFileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
            rollingFileAppender.StaticLogFileName = true;
            rollingFileAppender.ActivateOptions();

            var rootLogger = ((Hierarchy) LogManager.GetRepository()).Root;
            rootLogger.AddAppender(rollingFileAppender);
        }
    }
}
