using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace com.syrorel.log4unity
{
    /// <summary>
    /// Sends each event over UDP as a log4j XML event (as log viewers such as Log4View or Chainsaw receive them).
    /// </summary>
    public class XMLUdpAppender : UdpAppender
    {
        /// <summary>
        /// The UDP port on the log host that the events are sent to.
        /// </summary>
        public const int Port = 7071;

        /// <summary>
        /// Adds a new XMLUdpAppender to the root logger, sending to loghost:Port, and returns it.
        /// </summary>
        public static XMLUdpAppender Install(string loghost)
        {
            var addresses = Dns.GetHostAddresses(loghost);
            var layout = new XmlLayoutSchemaLog4J {LocationInfo = true};
            layout.ActivateOptions();
            var appender = new XMLUdpAppender
            {
                Name = nameof(XMLUdpAppender),
                RemoteAddress = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0],
                RemotePort = Port,
                Encoding = Encoding.UTF8,
                Layout = layout,
            };
            appender.ActivateOptions();
            ((Hierarchy) LogManager.GetRepository()).Root.AddAppender(appender);
            return appender;
        }
    }
}
