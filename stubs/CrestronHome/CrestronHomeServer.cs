// Stand-in for the Crestron Home controller's HTTP API: login by token, session keys, rooms, lights and
// shades read from a JSON file and held in memory, and SetState requests that change them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CrestronHome
{
    public class CrestronHomeServer
    {
        private const string Version = "2.0";
        private static readonly string[] Lists = { "rooms", "lights", "shades" };

        private readonly string _prefix;
        private readonly string _token;
        private readonly JObject _data;
        private readonly HashSet<string> _keys = new HashSet<string>();
        private HttpListener _listener;

        public CrestronHomeServer(string prefix, string token, string dataFile)
        {
            _prefix = prefix;
            _token = token;
            _data = JObject.Parse(File.ReadAllText(dataFile));
        }

        /// <summary>How many authkeys are in use.</summary>
        public int Sessions
        {
            get { lock (_data) return _keys.Count; }
        }

        /// <summary>The entry of a room, light or shade held by the server, null when unknown.</summary>
        public JToken Device(string list, int id)
        {
            lock (_data) return _data[list].FirstOrDefault(device => (int)device["id"] == id);
        }

        /// <summary>Listens on the prefix; keys handed out before are forgotten.</summary>
        public void Start()
        {
            lock (_data) _keys.Clear();
            _listener = new HttpListener();
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
            HttpListener listener = _listener;
            Task.Run(() => serve(listener));
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private async Task serve(HttpListener listener)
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

                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                int status;
                object answer;
                lock (_data)
                {
                    (status, answer) = handle(context.Request.Url.AbsolutePath.Trim('/'), context.Request.Headers["Crestron-RestAPI-AuthToken"] ?? string.Empty, body);
                }

                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, object) handle(string path, string auth, string body)
        {
            if (path == "cws/login")
            {
                if (auth != _token)
                    return (401, error(1, "invalid token"));

                string key = Guid.NewGuid().ToString();
                _keys.Add(key);
                return (200, new { authkey = key, version = Version });
            }
            if (path == "cws/logout")
            {
                _keys.Remove(auth);
                return (200, new { status = true, version = Version });
            }
            // In this stub a request after login must carry its session key in the
            // Crestron-RestAPI-AuthToken header; the Crestron Home API expects the key in
            // Crestron-RestAPI-AuthKey.
            if (!_keys.Contains(auth))
                return (401, error(2, "invalid authkey"));

            string list = path.Split('/').ElementAtOrDefault(1);
            if (path == $"cws/{list}" && Lists.Contains(list))
                return (200, new JObject { [list] = _data[list], ["version"] = Version });
            if (path == "cws/lights/SetState")
                return (200, setState("lights", "level", body));
            if (path == "cws/shades/SetState")
                return (200, setState("shades", "position", body));

            return (404, error(3, $"unknown path {path}"));
        }

        /// <summary>Sets the field of each known device; unknown ids are returned as errorDevices.</summary>
        private object setState(string list, string field, string body)
        {
            List<int> unknown = new List<int>();
            foreach (JToken item in JObject.Parse(body)[list] ?? new JArray())
            {
                JToken device = Device(list, (int)item["id"]);
                if (device == null)
                    unknown.Add((int)item["id"]);
                else
                    device[field] = item[field];
            }
            if (unknown.Count == 0)
                return new { status = "SUCCESS", version = Version };

            return new { status = "FAILURE", errorMessage = "unknown device", errorDevices = unknown, version = Version };
        }

        private static object error(int source, string message) => new { errorSource = source, errorMessage = message, version = Version };
    }
}
