// Stand-in for the real-time (RTT) broker: the program. Usage: broker [port] (default 1506, the
// client's default port). It listens on 127.0.0.1 until it is ended (Ctrl+C or kill).
using System;
using System.Threading;

namespace RttBroker
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1506;
            if (args.Length > 1 || (args.Length == 1 && !Int32.TryParse(args[0], out port)))
            {
                Console.Error.WriteLine("usage: broker [port]");
                return 2;
            }
            Broker broker = new Broker();
            broker.Start(port);
            Console.WriteLine("broker listening on 127.0.0.1:" + broker.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
