// Stand-in for the remote marketing-automation REST API, written from the connector's calls in
// 001_.../src/Pardot/PardotService.cs. One account, data in memory, every answer computed from
// what was sent. Replies are XML: rsp with stat "ok" or "fail", and err elements with a code.
// Usage: mono ApiStandIn.exe PORT EMAIL PASSWORD USER_KEY [CUSTOM_FIELDS,COMMA,SEPARATED] [KEY_LIFETIME_SECONDS]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace ApiStandIn
{
    public class ApiStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly string _email, _password, _userKey;
        private readonly string[] _customFields;
        private readonly Dictionary<string, DateTime> _apiKeys = new Dictionary<string, DateTime>();
        /// <summary>
        /// Prospects, API keys and ids live only in memory and are gone when the process ends,
        /// unlike the real service.
        /// </summary>
        private readonly List<Dictionary<string, string>> _prospects = new List<Dictionary<string, string>>();
        private long _nextId = 1000;

        public ApiStandIn(int port, string email, string password, string userKey, string[] customFields, TimeSpan keyLifetime)
        {
            _email = email;
            _password = password;
            _userKey = userKey;
            _customFields = customFields;
            KeyLifetime = keyLifetime;
            // Only plain HTTP on the loopback address is served here, whereas the real API is
            // reached over HTTPS.
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>How long an API key stays valid after the login that issued it.</summary>
        public TimeSpan KeyLifetime { get; set; }

        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: ApiStandIn.exe PORT EMAIL PASSWORD USER_KEY [CUSTOM_FIELDS] [KEY_LIFETIME_SECONDS]");
                Environment.Exit(2);
            }
            var fields = args.Length > 4 ? args[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            var lifetime = TimeSpan.FromSeconds(args.Length > 5 ? int.Parse(args[5]) : 3600);
            using (var server = new ApiStandIn(int.Parse(args[0]), args[1], args[2], args[3], fields, lifetime))
            {
                server.Start();
                Console.WriteLine("API stand-in listening on http://127.0.0.1:" + args[0] + "/api/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                XElement reply;
                lock (_lock)
                {
                    // RawUrl, because Mono decodes Url, so an escaped "#" there would cut the path.
                    reply = Answer(context.Request.HttpMethod, new Uri(context.Request.Url, context.Request.RawUrl), body);
                }
                var bytes = Encoding.UTF8.GetBytes(new XDocument(reply).ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>Answers /api/{resource}/version/{version}/{action...} with the query and form fields sent.</summary>
        private XElement Answer(string method, Uri url, string body)
        {
            var path = url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            var fields = HttpUtility.ParseQueryString(url.Query);
            fields.Add(HttpUtility.ParseQueryString(body));
            if (path.Length < 4 || path[0] != "api" || path[2] != "version")
            {
                return Fail(404, "Unknown resource");
            }
            var resource = path[1];
            var action = path.Skip(4).ToArray();
            if (resource == "login" && method == "POST")
            {
                return Login(fields);
            }
            DateTime issued;
            if (fields["user_key"] != _userKey || fields["api_key"] == null
                || !_apiKeys.TryGetValue(fields["api_key"], out issued) || DateTime.UtcNow - issued >= KeyLifetime)
            {
                return Fail(1, "Invalid API key or user key");
            }
            if (resource == "customField" && Is(action, "do", "query"))
            {
                return Ok(new XElement("result", new XElement("total_results", _customFields.Length),
                    _customFields.Select((name, i) => new XElement("customField", new XElement("id", i + 1), new XElement("name", name), new XElement("field_id", name)))));
            }
            // Only the customField query and the prospect query, read and upsert actions are
            // answered. Other resources and actions that the real API offers get a fail reply
            // here.
            if (resource != "prospect")
            {
                return Fail(404, "Unknown resource");
            }
            if (Is(action, "do", "query"))
            {
                // Every stored prospect comes back in one reply. Criteria, sorting and paging
                // fields, which the real API applies, are ignored here.
                return Ok(new XElement("result", new XElement("total_results", _prospects.Count), _prospects.Select(ToXml)));
            }
            if (Is(action, "do", "read") && action.Length >= 4)
            {
                var prospect = action[2] == "id" ? FindById(action[3]) : FindByEmail(action[3]);
                if (prospect == null)
                {
                    return action[2] == "id" ? Fail(3, "Invalid prospect ID") : Fail(4, "Invalid prospect email address");
                }
                return Ok(ToXml(prospect));
            }
            if (Is(action, "do", "upsert") && method == "POST")
            {
                return Upsert(action, fields);
            }
            return Fail(404, "Unknown action");
        }

        private XElement Login(NameValueCollection fields)
        {
            if (fields["email"] != _email || fields["password"] != _password || fields["user_key"] != _userKey)
            {
                return Fail(15, "Login failed");
            }
            var key = Guid.NewGuid().ToString("N");
            _apiKeys[key] = DateTime.UtcNow;
            // Version 3 is reported for every login, whereas the real API reports the account's
            // own API version.
            return Ok(new XElement("api_key", key), new XElement("version", "3"));
        }

        /// <summary>do/upsert/email/E or do/upsert/id/N/email/E: updates the prospect with that id or email, or creates one.</summary>
        private XElement Upsert(string[] action, NameValueCollection fields)
        {
            Dictionary<string, string> prospect;
            string email;
            if (action.Length >= 6 && action[2] == "id" && action[4] == "email")
            {
                prospect = FindById(action[3]);
                if (prospect == null)
                {
                    return Fail(3, "Invalid prospect ID");
                }
                email = action[5];
            }
            else if (action.Length >= 4 && action[2] == "email")
            {
                email = action[3];
                prospect = FindByEmail(email);
            }
            else
            {
                return Fail(4, "Invalid prospect email address");
            }
            if (prospect == null)
            {
                prospect = new Dictionary<string, string> { { "id", (_nextId++).ToString() }, { "score", "0" } };
                _prospects.Add(prospect);
            }
            prospect["email"] = email;
            foreach (var name in fields.AllKeys.Where(k => k != null && k != "user_key" && k != "api_key" && k != "id"))
            {
                prospect[name] = fields[name];
            }
            return Ok(ToXml(prospect));
        }

        private Dictionary<string, string> FindById(string id)
        {
            return _prospects.FirstOrDefault(p => p["id"] == id);
        }

        private Dictionary<string, string> FindByEmail(string email)
        {
            return _prospects.FirstOrDefault(p => string.Equals(p["email"], email, StringComparison.OrdinalIgnoreCase));
        }

        private static bool Is(string[] action, string first, string second)
        {
            return action.Length >= 2 && action[0] == first && action[1] == second;
        }

        private static XElement ToXml(Dictionary<string, string> prospect)
        {
            return new XElement("prospect", prospect.Select(f => new XElement(XmlConvert.EncodeLocalName(f.Key), f.Value)));
        }

        private static XElement Ok(params object[] content)
        {
            return new XElement("rsp", new XAttribute("stat", "ok"), new XAttribute("version", "1.0"), content);
        }

        private static XElement Fail(int code, string message)
        {
            return new XElement("rsp", new XAttribute("stat", "fail"), new XAttribute("version", "1.0"),
                new XElement("err", new XAttribute("code", code), message));
        }
    }
}
