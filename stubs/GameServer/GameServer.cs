// Stand-in for the game's server, which is not part of this code: a small HttpListener server on
// 127.0.0.1 that answers the runtime's requests from data.json beside it. It is not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ElsaZo.NetworkProtocol;

namespace ElsaZo.Stubs
{
    public class GameServer : IDisposable
    {
        readonly object gate = new object();
        readonly HttpListener listener = new HttpListener();
        readonly JObject data;
        readonly HashSet<string> accountTokens = new HashSet<string>();
        readonly Dictionary<string, string> deviceByGameToken = new Dictionary<string, string>();
        readonly Dictionary<string, JObject> userByDevice = new Dictionary<string, JObject>();
        readonly List<HttpListenerResponse> streams = new List<HttpListenerResponse>();

        public GameServer(int port)
        {
            Address = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Address + "/");
            using var reader = new StreamReader(typeof(GameServer).Assembly.GetManifestResourceStream("data.json"));
            data = JObject.Parse(reader.ReadToEnd());
        }

        public string Address { get; }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            listener.Start();
            _ = Task.Run(Listen);
        }

        /// <summary>
        /// Stops listening and ends every open event stream; Start listens again with the same state.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
            lock (gate)
            {
                streams.ForEach(stream => stream.Abort());
                streams.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
            listener.Close();
        }

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var token = context.Request.Headers[RequestField.TOKEN] ?? string.Empty;
            if (context.Request.HttpMethod == "GET" && path == "/admin/event_stream")
            {
                OpenStream(context.Response, token);
                return;
            }
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            JObject reply;
            lock (gate)
            {
                reply = Reply(path, token, body.Length == 0 ? new JObject() : JObject.Parse(body));
            }
            if (reply == null)
            {
                Send(context.Response, 401, "text/plain", "invalid token");
            }
            else
            {
                Send(context.Response, 200, ReqFormatFlag.JSON, reply.ToString(Formatting.None));
            }
        }

        /// <summary>
        /// The envelope for a POST, or null when its token is missing or unknown.
        /// </summary>
        JObject Reply(string path, string token, JObject body)
        {
            var deviceId = body.Value<string>("deviceId");
            switch (path)
            {
                case "/account/login":
                    var known = data["accounts"].Any(account => account.Value<string>("username") == body.Value<string>("username")
                        && account.Value<string>("password") == body.Value<string>("password"));
                    if (!known)
                    {
                        return Envelope(null, "wrong username or password");
                    }
                    var accountToken = Guid.NewGuid().ToString("N");
                    accountTokens.Add(accountToken);
                    return Envelope(new JObject { ["token"] = accountToken });
                case "/admin/schema/get":
                    return !accountTokens.Contains(token) ? null
                        : Envelope(new JObject { ["templates"] = data["templates"], ["userTemplate"] = data["userTemplate"] });
                case "/game/login":
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        return Envelope(null, "no device id");
                    }
                    if (!userByDevice.TryGetValue(deviceId, out var user))
                    {
                        // The device's user is made from the initial user at its first login.
                        user = (JObject)data["user"].DeepClone();
                        user["id"] = Guid.NewGuid().ToString("N");
                        userByDevice[deviceId] = user;
                    }
                    var gameToken = Guid.NewGuid().ToString("N");
                    deviceByGameToken[gameToken] = deviceId;
                    return Envelope(new JObject { ["user"] = user, ["token"] = gameToken });
                case "/game/user/remove":
                    if (!accountTokens.Contains(token))
                    {
                        return null;
                    }
                    return userByDevice.Remove(deviceId ?? string.Empty, out var removed)
                        ? Envelope(new JObject { ["userId"] = removed["id"] })
                        : Envelope(null, "unknown device");
            }
            if (!path.StartsWith("/game/"))
            {
                return Envelope(null, "unknown api");
            }
            if (!deviceByGameToken.TryGetValue(token, out var device))
            {
                return null;
            }
            if (path == "/game/content/get")
            {
                return Envelope(new JObject { ["content"] = data["content"] });
            }
            if (!userByDevice.TryGetValue(device, out var player))
            {
                return Envelope(null, "unknown user");
            }
            // The body's fields are set on the user; those that change make the diff.
            var diff = new JObject();
            foreach (var field in body.Properties())
            {
                if (!JToken.DeepEquals(player[field.Name], field.Value))
                {
                    player[field.Name] = field.Value.DeepClone();
                    diff[field.Name] = field.Value.DeepClone();
                }
            }
            Broadcast(new JObject { ["api"] = path, ["userId"] = player["id"], ["diff"] = diff }.ToString(Formatting.None));
            return Envelope(new JObject { ["result"] = body, ["diff"] = diff });
        }

        static JObject Envelope(JObject payload, string error = null)
        {
            return new JObject { ["isOkay"] = error == null, ["error"] = error, ["data"] = payload };
        }

        static void Send(HttpListenerResponse response, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes);
            response.Close();
        }

        void OpenStream(HttpListenerResponse response, string token)
        {
            lock (gate)
            {
                if (!accountTokens.Contains(token) && !deviceByGameToken.ContainsKey(token))
                {
                    Send(response, 401, "text/plain", "invalid token");
                    return;
                }
                response.ContentType = "text/event-stream";
                response.SendChunked = true;
                // A comment line sends the headers at once; readers pass over it.
                Write(response, ": open\n\n");
                streams.Add(response);
            }
        }

        void Broadcast(string line)
        {
            streams.RemoveAll(stream => !Write(stream, $"data: {line}\n\n"));
        }

        static bool Write(HttpListenerResponse response, string text)
        {
            try
            {
                response.OutputStream.Write(Encoding.UTF8.GetBytes(text));
                response.OutputStream.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
