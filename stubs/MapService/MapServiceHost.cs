// Stand-in map service: a small HTTP server on 127.0.0.1 that answers the SDK's requests from a data folder.
// Sign-in accepts only the keys given at start and hands out session ids that expire; every other route needs a live
// session in the x-BM-Key header and is answered from a file whose path is built from the request (see FileRoute).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace MapService
{
    public sealed class MapServiceHost : IDisposable
    {
        public const string SignInPath = "/geo/webservices/v1/LoggingService/LoggingService.svc/Log";
        public const string SessionHeader = "x-BM-Key";

        /// <summary> Text in served JSON files that is replaced with this service's own address. </summary>
        public const string ServiceBaseToken = "{serviceBase}";

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> keys;
        private readonly string dataFolder;
        private readonly TimeSpan sessionLifetime;
        private readonly ConcurrentDictionary<string, DateTime> sessions = new ConcurrentDictionary<string, DateTime>();
        private readonly List<FileRoute> routes = new List<FileRoute>();

        public MapServiceHost(int port, IEnumerable<string> keys, string dataFolder, TimeSpan sessionLifetime)
        {
            this.keys = new HashSet<string>(keys);
            this.dataFolder = Path.GetFullPath(dataFolder);
            this.sessionLifetime = sessionLifetime;
            BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add(BaseAddress.ToString());

            AddRoute(new FileRoute("/tiles/gen", "generation/id.txt", "text/plain"));
            AddRoute(new FileRoute("/tiles/imggen", "generation/{g}/{imagetype}{&rest}.txt", "text/plain", "n"));
            AddRoute(new FileRoute("/REST/V1/MapControlConfiguration/unity/1.0.4.0", "configuration/{mkt}.json", "application/json", "environment", "region"));
            AddRoute(new FileRoute("/files/", "files/{path}", "application/octet-stream"));

            // Map data, each file named by the request's parameters (the subdomain and session key pick no data).
            AddRoute(new FileRoute("/tiles/image", "image/{genId}/{layers}/{language}-{region}/{tileId}{&rest}", "application/octet-stream", "subdomain", "key"));
            AddRoute(new FileRoute("/tiles/model", "model/{genId}/{tf}/{tileId}", "application/octet-stream"));
            AddRoute(new FileRoute("/tiles/elevation", "elevation/{genId}/{diu}/{tileId}", "application/octet-stream"));
            AddRoute(new FileRoute("/tiles/coverage", "coverage/{genId}/{imageType}/{cm}/{tf}/{tileId}", "application/octet-stream"));
            AddRoute(new FileRoute("/odvs/schema", "odvs/schema/{genId}", "application/octet-stream"));
            AddRoute(new FileRoute("/odvs/header", "odvs/header/{genId}/{dataSource}/{gridId}", "application/octet-stream"));
            AddRoute(new FileRoute("/odvs/version", "odvs/version/{dataTypeId}/{src}", "application/octet-stream"));
            AddRoute(new FileRoute("/odvs/index", "odvs/index/{dataTypeId}/{dataVersion}", "application/octet-stream"));
            AddRoute(new FileRoute("/odvs/chunk", "odvs/chunk/{dataTypeId}/{dataVersion}/{chunkId}", "application/octet-stream"));
        }

        public Uri BaseAddress { get; }

        /// <summary> Adds a route; later routes for the same path win. </summary>
        public void AddRoute(FileRoute route)
        {
            routes.Insert(0, route);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(ListenAsync);
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }

            listener.Close();
        }

        private async Task ListenAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path == SignInPath)
                {
                    SignIn(context.Request, response);
                }
                else if (!HasLiveSession(context.Request.Headers[SessionHeader]))
                {
                    response.StatusCode = 401;
                }
                else
                {
                    Serve(context.Request, response);
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Console.Error.WriteLine(e);
            }
            finally
            {
                response.Close();
            }
        }

        private void SignIn(HttpListenerRequest request, HttpListenerResponse response)
        {
            string key = request.QueryString["auth"];
            if (key == null || !keys.Contains(key))
            {
                response.StatusCode = 401;
                return;
            }

            string sessionId = Guid.NewGuid().ToString("N");
            DateTime expiresAt = DateTime.UtcNow + sessionLifetime;
            sessions[sessionId] = expiresAt;

            string capabilitiesFile = Path.Combine(dataFolder, "session", "capabilities.txt");
            IEnumerable<string> capabilities = File.Exists(capabilitiesFile)
                ? File.ReadAllLines(capabilitiesFile).Where(line => line.Length > 0)
                : Enumerable.Empty<string>();
            string json = "{\"sessionId\":\"" + sessionId + "\",\"capabilities\":[" +
                string.Join(",", capabilities.Select(c => "\"" + c.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + "]}";

            response.Headers["X-BM-AuthExpire"] = expiresAt.ToString("r");
            Write(response, "application/json", Encoding.UTF8.GetBytes(json));
        }

        private bool HasLiveSession(string sessionId)
        {
            return sessionId != null && sessions.TryGetValue(sessionId, out DateTime expiresAt) && DateTime.UtcNow <= expiresAt;
        }

        private void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            FileRoute route = routes.FirstOrDefault(r => r.Matches(path));
            string relative = route?.FilePath(path, request.QueryString);
            if (relative == null)
            {
                response.StatusCode = 404;
                return;
            }

            string file = Path.GetFullPath(Path.Combine(dataFolder, relative));
            if (!file.StartsWith(dataFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }

            byte[] content = File.ReadAllBytes(file);
            if (route.ContentType == "application/json")
            {
                string serviceBase = BaseAddress.GetLeftPart(UriPartial.Authority);
                content = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(content).Replace(ServiceBaseToken, serviceBase));
            }

            Write(response, route.ContentType, content);
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] content)
        {
            response.StatusCode = 200;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
