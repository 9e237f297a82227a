// Stands in for the game's web API server (one server for 003 and 004), on 127.0.0.1 only.
// Plain HTTP/1.1 over a TcpListener. The client reaches it as its HTTP proxy (requests come in absolute
// form, "POST http://host/api HTTP/1.1") or directly ("POST /api"); CONNECT is refused, so nothing leaves.
// Answers in the form the client's WebRequest reads: {"__bas":{...},"__err":{...},"__dat":{...}}.
// Endpoints: a static method marked [WebApi("name")] in any partial file of WebApiServer, or an entry in Handlers
// (a name "PATH/*" answers every path under PATH).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Servers
{
    [AttributeUsage(AttributeTargets.Method)]
    public class WebApiAttribute : Attribute
    {
        public string Name;
        public WebApiAttribute(string name) { Name = name; }
    }

    /// <summary>An error answer: thrown by a handler, or set in WebApiServer.Errors by a test.</summary>
    public class WebApiError : Exception
    {
        public int Code;
        public string Result;
        public WebApiError(int code, string message, string result = "NG") : base(message) { Code = code; Result = result; }
    }

    /// <summary>One call: the api name (the URL path), the posted form fields (last value wins) and the raw body.</summary>
    public class WebApiRequest
    {
        public string Api, Host;
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public byte[] Body;
        public string this[string key] => Form.TryGetValue(key, out var v) ? v : null;
    }

    public static partial class WebApiServer
    {
        /// <summary>api name -> handler returning the __dat object (or byte[] for a raw answer).</summary>
        public static readonly ConcurrentDictionary<string, Func<WebApiRequest, object>> Handlers = new ConcurrentDictionary<string, Func<WebApiRequest, object>>();
        /// <summary>api name -> error answer given instead of calling the handler (tests ask for errors here).</summary>
        public static readonly ConcurrentDictionary<string, WebApiError> Errors = new ConcurrentDictionary<string, WebApiError>();
        /// <summary>In-memory state the endpoints share.</summary>
        public static readonly ConcurrentDictionary<string, object> State = new ConcurrentDictionary<string, object>();
        /// <summary>Calls received, oldest first.</summary>
        public static readonly ConcurrentQueue<WebApiRequest> Received = new ConcurrentQueue<WebApiRequest>();

        public static int Port { get; private set; }
        /// <summary>This server's base URL, e.g. http://127.0.0.1:5000/.</summary>
        public static string BaseUrl => "http://127.0.0.1:" + Port + "/";

        static TcpListener listener;

        public static int Start(int port)
        {
            foreach (var m in typeof(WebApiServer).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var a = m.GetCustomAttribute<WebApiAttribute>();
                if (a != null)
                {
                    Handlers.TryAdd(a.Name, (Func<WebApiRequest, object>)m.CreateDelegate(typeof(Func<WebApiRequest, object>)));
                }
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var l = listener;
            new Thread(() => Accept(l)) { IsBackground = true, Name = "WebApiServer" }.Start();
            return Port;
        }

        public static void Stop()
        {
            listener?.Stop();
            listener = null;
            Errors.Clear();
            State.Clear();
            Received.Clear();
        }

        static void Accept(TcpListener l)
        {
            try
            {
                while (true)
                {
                    var client = l.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }   // listener stopped
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (ServeOne(stream)) { }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Reads one request and writes its answer; false when the connection is to close.</summary>
        static bool ServeOne(Stream stream)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line))
            {
                return false;
            }
            var parts = line.Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string h; !string.IsNullOrEmpty(h = ReadLine(stream));)
            {
                int c = h.IndexOf(':');
                if (c > 0) headers[h.Substring(0, c).Trim()] = h.Substring(c + 1).Trim();
            }
            if (parts[0] == "CONNECT")
            {
                Write(stream, 403, "text/plain", Encoding.UTF8.GetBytes("no tunnels"), false);
                return false;
            }
            byte[] body = ReadBody(stream, headers);
            var target = parts.Length > 1 ? parts[1] : "/";
            var uri = target.StartsWith("/") ? new Uri("http://" + (headers.TryGetValue("Host", out var host) ? host : "localhost") + target) : new Uri(target);
            var req = new WebApiRequest { Api = uri.AbsolutePath.Trim('/'), Host = uri.Authority, Body = body };
            ParseForm(req, headers.TryGetValue("Content-Type", out var ct) ? ct : "", body);
            ParseQuery(req.Form, uri.Query.TrimStart('?'));
            Received.Enqueue(req);
            int status = 200;
            byte[] answer;
            string type = "application/json";
            try
            {
                if (Errors.TryGetValue(req.Api, out var err))
                {
                    throw err;
                }
                var handler = Handler(req.Api);
                if (handler == null)
                {
                    status = 404;
                    answer = Encoding.UTF8.GetBytes("no such api: " + req.Api);
                    type = "text/plain";
                }
                else
                {
                    object dat = handler(req);
                    if (dat is byte[] raw)
                    {
                        answer = raw;
                        type = "application/octet-stream";
                    }
                    else
                    {
                        answer = Answer("OK", 0, "", dat);
                    }
                }
            }
            catch (WebApiError e)
            {
                answer = Answer(e.Result, e.Code, e.Message, null);
            }
            catch (Exception e)
            {
                status = 500;
                answer = Encoding.UTF8.GetBytes(e.ToString());
                type = "text/plain";
            }
            bool keep = !(headers.TryGetValue("Connection", out var conn) && conn.Equals("close", StringComparison.OrdinalIgnoreCase));
            Write(stream, status, type, answer, keep);
            return keep;
        }

        /// <summary>The api's handler, else that of "PATH/*" for the nearest PATH above it (files served by path).</summary>
        static Func<WebApiRequest, object> Handler(string api)
        {
            if (Handlers.TryGetValue(api, out var handler)) return handler;
            for (int i = api.LastIndexOf('/'); i > 0; i = api.LastIndexOf('/', i - 1))
                if (Handlers.TryGetValue(api.Substring(0, i) + "/*", out handler)) return handler;
            return null;
        }

        static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>The envelope every JSON answer has: __bas (result, server time), __err (code 0 when OK), __dat.</summary>
        public static byte[] Answer(string result, int errCode, string errMsg, object dat)
        {
            var env = new Dictionary<string, object>
            {
                ["__bas"] = Maintenance(new Dictionary<string, object> { ["result"] = result, ["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }),
                ["__err"] = new Dictionary<string, object> { ["errCode"] = errCode, ["errMsg"] = errMsg },
            };
            if (dat != null)
            {
                env["__dat"] = dat;
            }
            return JsonSerializer.SerializeToUtf8Bytes(env, json);
        }

        static void Write(Stream s, int status, string type, byte[] body, bool keep)
        {
            var head = "HTTP/1.1 " + status + " " + (status == 200 ? "OK" : "Error") + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length
                + "\r\nConnection: " + (keep ? "keep-alive" : "close") + "\r\n\r\n";
            var h = Encoding.ASCII.GetBytes(head);
            s.Write(h, 0, h.Length);
            s.Write(body, 0, body.Length);
            s.Flush();
        }

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') sb.Append((char)b);
            }
            return b < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        static byte[] ReadBody(Stream s, Dictionary<string, string> headers)
        {
            var ms = new MemoryStream();
            if (headers.TryGetValue("Content-Length", out var len))
            {
                Copy(s, ms, long.Parse(len));
            }
            else if (headers.TryGetValue("Transfer-Encoding", out var te) && te.Contains("chunked"))
            {
                for (long n; (n = Convert.ToInt64(ReadLine(s).Split(';')[0].Trim(), 16)) > 0; ReadLine(s))
                {
                    Copy(s, ms, n);
                }
                while (!string.IsNullOrEmpty(ReadLine(s))) { }
            }
            return ms.ToArray();
        }

        static void Copy(Stream s, Stream to, long n)
        {
            var buf = new byte[8192];
            for (int r; n > 0 && (r = s.Read(buf, 0, (int)Math.Min(buf.Length, n))) > 0; n -= r)
            {
                to.Write(buf, 0, r);
            }
        }

        static void ParseQuery(Dictionary<string, string> form, string text)
        {
            foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int e = pair.IndexOf('=');
                form[WebUtility.UrlDecode(e < 0 ? pair : pair.Substring(0, e))] = e < 0 ? "" : WebUtility.UrlDecode(pair.Substring(e + 1));
            }
        }

        /// <summary>Reads an url-encoded or multipart form body into req.Form.</summary>
        static void ParseForm(WebApiRequest req, string contentType, byte[] body)
        {
            if (contentType.StartsWith("application/x-www-form-urlencoded"))
            {
                ParseQuery(req.Form, Encoding.UTF8.GetString(body));
                return;
            }
            int bi = contentType.IndexOf("boundary=");
            if (!contentType.StartsWith("multipart/") || bi < 0)
            {
                return;
            }
            var boundary = "--" + contentType.Substring(bi + 9).Split(';')[0].Trim('"');
            var text = Encoding.Latin1.GetString(body);
            foreach (var part in text.Split(boundary).Skip(1))
            {
                int sep = part.IndexOf("\r\n\r\n");
                if (sep < 0) continue;
                var head = part.Substring(0, sep);
                int ni = head.IndexOf("name=\"");
                if (ni < 0) continue;
                var name = head.Substring(ni + 6, head.IndexOf('"', ni + 6) - ni - 6);
                var value = part.Substring(sep + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                req.Form[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
            }
        }
    }
}
