// Stand-in for the web server that runs the example site. Debian's xsp4 (mono-xsp4 4.2) does not
// start on this machine's Mono 6.8: it needs TLS types that Mono.Security no longer has. This small
// server does xsp4's part and no more: an ASP.NET application for the site's folder, fed by HttpListener.
// Usage: mono WebHostStandIn.exe PORT SITE_FOLDER (the site's bin/ must hold WebHostStandIn.exe)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHostStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Both arguments are required, and without them this throws. xsp4 instead falls back
            // to a default port and the current folder.
            int port = int.Parse(args[0]);
            var host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Path.GetFullPath(args[1]));
            var listener = new HttpListener();
            // Only the loopback address is bound, and only plain HTTP is served. xsp4 listens on
            // all addresses by default and can also serve HTTPS.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Site " + args[1] + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(host, port, context));
            }
        }

        private static void Serve(SiteHost host, int port, HttpListenerContext context)
        {
            var request = context.Request;
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var headers = request.Headers.AllKeys.Select(k => new[] { k, request.Headers[k] }).ToArray();
            var answer = host.Process(port, request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), headers, body.ToArray());
            var response = context.Response;
            response.StatusCode = answer.Status;
            foreach (var header in answer.Headers.Where(h => !h[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase)))
            {
                response.Headers.Add(header[0], header[1]);
            }
            response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
            response.Close();
        }
    }

    [Serializable]
    public class Answer
    {
        public int Status = 200;
        public List<string[]> Headers = new List<string[]>();
        public byte[] Body;
    }

    /// <summary>Lives in the site's application domain and runs one request there.</summary>
    public class SiteHost : MarshalByRefObject
    {
        public Answer Process(int port, string verb, string path, string query, string[][] headers, byte[] body)
        {
            var request = new Request(port, verb, path.TrimStart('/'), query, headers, body);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            request.Answer.Body = request.Output.ToArray();
            return request.Answer;
        }

        public override object InitializeLifetimeService() => null;
    }

    internal class Request : SimpleWorkerRequest
    {
        private readonly int _port;
        private readonly string _verb;
        private readonly string[][] _headers;
        private readonly byte[] _body;
        internal readonly Answer Answer = new Answer();
        internal readonly MemoryStream Output = new MemoryStream();
        internal readonly ManualResetEvent Done = new ManualResetEvent(false);

        public Request(int port, string verb, string page, string query, string[][] headers, byte[] body)
            : base(page, query, TextWriter.Null)
        {
            _port = port;
            _verb = verb;
            _headers = headers;
            _body = body;
        }

        public override string GetHttpVerbName() => _verb;
        public override string GetServerName() => "127.0.0.1";
        public override int GetLocalPort() => _port;
        public override string GetKnownRequestHeader(int index) => GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        public override string GetUnknownRequestHeader(string name) =>
            _headers.FirstOrDefault(h => h[0].Equals(name, StringComparison.OrdinalIgnoreCase))?[1];
        public override string[][] GetUnknownRequestHeaders() =>
            _headers.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).ToArray();
        public override byte[] GetPreloadedEntityBody() => _body;
        public override int GetPreloadedEntityBodyLength() => _body.Length;
        public override int GetTotalEntityBodyLength() => _body.Length;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;
        public override void SendStatus(int statusCode, string statusDescription) => Answer.Status = statusCode;
        public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        public override void SendUnknownResponseHeader(string name, string value) => Answer.Headers.Add(new[] { name, value });
        public override void SendResponseFromMemory(byte[] data, int length) => Output.Write(data, 0, length);
        public override void EndOfRequest() => Done.Set();
    }
}
