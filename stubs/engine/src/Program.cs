// Stand-in for the messaging engine (a server that can't be had): the program that runs it.
//   engine PORT [-h HTTPPORT] [-b BUS] [-m ME] [-q QUEUE]... [-t TOPICSPACE]...
// It listens on 127.0.0.1:PORT until it is interrupted (Ctrl+C) or killed; its state is in memory only.
using System;
using System.Threading;

namespace IBM.XMS.SIB.Engine
{
    public static class Program
    {
        private const string Usage =
            "usage: engine PORT [-h HTTPPORT] [-b BUS] [-m ME] [-q QUEUE]... [-t TOPICSPACE]...\n" +
            "  listens on 127.0.0.1:PORT (and for the HTTP tunnel on 127.0.0.1:HTTPPORT)\n" +
            "  as messaging engine ME (default ME1) of bus BUS (default BUS1),\n" +
            "  with the queues and topic spaces named (Default.Topic.Space is always there)";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }
            string bus = "BUS1";
            string me = "ME1";
            int httpPort = 0;
            var queues = new System.Collections.Generic.List<string>();
            var spaces = new System.Collections.Generic.List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (i + 1 >= args.Length)
                {
                    Console.Error.WriteLine(Usage);
                    return 1;
                }
                string value = args[++i];
                switch (args[i - 1])
                {
                    case "-h":
                        if (int.TryParse(value, out httpPort) && httpPort > 0 && httpPort <= 65535) break;
                        Console.Error.WriteLine(Usage);
                        return 1;
                    case "-b": bus = value; break;
                    case "-m": me = value; break;
                    case "-q": queues.Add(value); break;
                    case "-t": spaces.Add(value); break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 1;
                }
            }

            MessagingEngine engine = new MessagingEngine(bus, me);
            foreach (string q in queues) engine.DefineQueue(q);
            foreach (string t in spaces) engine.DefineTopicSpace(t);
            engine.Start(port);
            Console.WriteLine("Messaging engine {0} of bus {1} listening on 127.0.0.1:{2}", me, bus, port);
            if (httpPort > 0)
            {
                engine.StartTunnel(httpPort);
                Console.WriteLine("HTTP tunnel listening on 127.0.0.1:{0}", httpPort);
            }

            // In-memory state only: the program runs until it is interrupted or killed.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
