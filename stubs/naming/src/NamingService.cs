// Stand-in for the SOAP naming service (a JNDI lookup web service) that IBM.XMS.Admin's WSInitialContext asks
// through WebReference/JndiLookup. It answers the document/literal "lookup" request on 127.0.0.1
// from a bindings file in the key=value form the file context reads: NAME/ClassName, and
// NAME/RefAddr/N/Type with NAME/RefAddr/N/Content for N = 0, 1, ... Each RefAddr goes back as one
// property, its Type as key and its Content as value, so a file for this service holds the typed
// keys a real service sends (STRING_queueName, INT_CCSID ...). The file is read at each request; an
// unbound name gets a nil lookupReturn. Usage: naming BINDINGS-FILE [port] (default 9080).
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace NamingService
{
    public class NamingService
    {
        private const string NS = "http://www.ibm.com/xmlns/prod/websphere/messaging/jndilookup";

        private readonly string bindingsFile;
        private HttpListener listener;

        public NamingService(string bindingsFile)
        {
            this.bindingsFile = bindingsFile;
        }

        /// <summary>The port listened on (the one chosen when started on port 0).</summary>
        public int Port { get; private set; }

        /// <summary>Starts serving http://127.0.0.1:port/ (0 = a free port) and returns at once.</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Port = port;
            Thread serveThread = new Thread(new ThreadStart(Serve));
            serveThread.IsBackground = true;
            serveThread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlNode name = request.GetElementsByTagName("name", NS)[0];
                byte[] reply = Encoding.UTF8.GetBytes(Reply(name == null ? null : name.InnerText));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        private string Reply(string name)
        {
            Hashtable bindings = new Hashtable();
            foreach (string line in File.ReadAllLines(bindingsFile))
            {
                int index = line.IndexOf('=');
                if (index > 0 && !line.StartsWith("#")) bindings[line.Substring(0, index)] = line.Substring(index + 1);
            }
            string className = (string)bindings[name + "/ClassName"];
            StringBuilder body = new StringBuilder();
            if (className == null)
            {
                body.Append("<lookupReturn xsi:nil=\"true\"/>");
            }
            else
            {
                body.Append("<lookupReturn><className>" + SecurityElement.Escape(className) + "</className><properties>");
                string prefix = name + "/RefAddr/";
                for (int i = 0; bindings.ContainsKey(prefix + i + "/Type"); i++)
                {
                    body.Append("<items><key>" + SecurityElement.Escape((string)bindings[prefix + i + "/Type"]) + "</key><value>" +
                                SecurityElement.Escape((string)bindings[prefix + i + "/Content"]) + "</value></items>");
                }
                body.Append("</properties></lookupReturn>");
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                   " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soap:Body><lookupResponse xmlns=\"" + NS + "\">" +
                   body + "</lookupResponse></soap:Body></soap:Envelope>";
        }

        public static int Main(string[] args)
        {
            int port = 9080;
            if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && !Int32.TryParse(args[1], out port)))
            {
                Console.Error.WriteLine("usage: naming BINDINGS-FILE [port]");
                return 2;
            }
            NamingService service = new NamingService(args[0]);
            service.Start(port);
            Console.WriteLine("naming service listening on 127.0.0.1:" + service.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
