// Stand-in for the game's server: the console program that runs StandInServer until `quit`.
using System;
using System.Threading;
using com.game.config;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            var loginPort = args.Length > 0 ? int.Parse(args[0]) : AppConst.SocketPort;
            var lordPort = args.Length > 1 ? int.Parse(args[1]) : AppConst.SocketPort + 1;
            using var server = new StandInServer();
            if (args.Length > 2) server.Version = args[2];
            server.Start(loginPort, lordPort);
            Console.WriteLine($"login server {StandInServer.Host}:{server.LoginPort}, lord server {StandInServer.Host}:{server.LordPort}");
            Console.WriteLine("commands: drop, quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                switch (line.Trim())
                {
                    case "drop":
                        server.DropClients();
                        Console.WriteLine("dropped all clients");
                        break;
                    case "quit":
                        return;
                }
            }

            // end of input: keep serving until the process is stopped
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
