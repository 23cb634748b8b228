// Stand-in for an ASP.NET web server (such as xsp) hosting .asmx web services, here the stock-quote
// sample of SQDNNonInline. Usage: asmxhost PORT, run from the bin/ folder of an application folder that
// holds the .asmx files (bin/ holds their assemblies and asmxhost.exe, which ASP.NET loads there).
// The host listens on 127.0.0.1:PORT until it is ended.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace AsmxHost
{
    /// <summary>
    /// Created by ASP.NET in the application's own domain; takes each request from an HttpListener
    /// and hands it to the ASP.NET runtime of that domain.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        private HttpListener listener;

        public static Host Start(int port, string appDir)
        {
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", appDir);
            host.Listen(port);
            return host;
        }

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !Int32.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: asmxhost PORT");
                return 2;
            }
            string appDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            Start(port, appDir);
            Console.WriteLine("asmxhost listening on 127.0.0.1:" + port + ", application folder " + appDir);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Listen(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            HttpRuntime.UnloadAppDomain();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(delegate { HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context)); });
                }
            }
            catch (Exception) when (!listener.IsListening)
            {
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// One request: passes on the method, path, query, headers (SOAPAction among them) and the POST
    /// body, and writes the status, headers and body ASP.NET sends back to the listener's response.
    /// </summary>
    internal class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerRequest request;
        private readonly HttpListenerResponse response;

        internal ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            request = context.Request;
            response = context.Response;
        }

        public override string GetHttpVerbName()
        {
            return request.HttpMethod;
        }

        public override string GetKnownRequestHeader(int index)
        {
            return request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            string action = request.Headers["SOAPAction"];
            return action == null ? new string[0][] : new string[][] { new string[] { "SOAPAction", action } };
        }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            return request.InputStream.Read(buffer, 0, size);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            response.StatusCode = statusCode;
            response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentType)
                response.ContentType = value;
            else if (index != HeaderContentLength)
                response.AddHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            response.AddHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            response.OutputStream.Write(data, 0, length);
        }

        public override void EndOfRequest()
        {
            response.Close();
        }
    }
}
