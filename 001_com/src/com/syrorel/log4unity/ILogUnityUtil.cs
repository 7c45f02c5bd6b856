using log4net;

namespace com.syrorel.log4unity
{
    public static class ILogUnityUtil
    {
        /// <summary>
        /// Logs message as an error on log when condition is false.
        /// </summary>
        public static void Assert(ILog log, bool condition, string message)
        {
            if (!condition) log.Error(message);
        }
    }
}
