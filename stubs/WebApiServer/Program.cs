// Stand-in for the client's web API server, which can't be had: a small working replacement that
// answers the endpoints WebApiProxy calls (score history, word translation, word audio address) and
// serves audio and pictures from its files/ folder, with blank placeholders for missing ones.
// Usage: mono WebApiServer.exe [port]   (default port 5080, listens on http://127.0.0.1:{port}/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiServer
{
    /// <summary>
    /// Console entry and in-process start for tests.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            Start(port);
            Console.WriteLine("WebApiServer listening on http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts the server on http://127.0.0.1:{port}/ with the data folder next to the program
        /// (the folder holding dictionary.json). Stop it with the returned listener's Close().
        /// </summary>
        public static HttpListener Start(int port)
        {
            return Start(port, FindDataDir());
        }

        /// <summary>
        /// Starts the server with the given data folder (dictionary.json and files/).
        /// Each start has its own empty history store.
        /// </summary>
        public static HttpListener Start(int port, string dataDir)
        {
            var server = new Server(dataDir);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        break; // the listener was stopped
                    }
                    ThreadPool.QueueUserWorkItem(_ => server.Handle(context));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        /// <summary>
        /// The folder holding dictionary.json: the application's or this assembly's folder (the build
        /// copies the data there), or else stubs/WebApiServer found by walking up from them.
        /// </summary>
        private static string FindDataDir()
        {
            string[] starts = { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(typeof(Program).Assembly.Location) };
            foreach (string start in starts)
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "dictionary.json")))
                        return dir.FullName;
                    string source = Path.Combine(dir.FullName, "stubs", "WebApiServer");
                    if (File.Exists(Path.Combine(source, "dictionary.json")))
                        return source;
                }
            }
            throw new FileNotFoundException("dictionary.json not found from " + string.Join(", ", starts));
        }
    }

    /// <summary>
    /// Answers one request: /api/{ApiType} (JSON in, RespCode JSON out) and /files/{path}.
    /// </summary>
    internal class Server
    {
        private static readonly string[] HistoryApis =
        {
            "CommitScoreHistory", "ItemHistory", "HistoryItems", "GetHisScoreInfo",
            "PaperSynchronize_getItemResult", "EnglishReportItemDetail"
        };

        private static readonly string[] PictureExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

        private readonly string _filesDir;
        private readonly JObject _dictionary;
        /// <summary>committed attempts per "exam_attend_id|item_id", oldest first</summary>
        private readonly Dictionary<string, List<JObject>> _history = new Dictionary<string, List<JObject>>();

        public Server(string dataDir)
        {
            _filesDir = Path.GetFullPath(Path.Combine(dataDir, "files")) + Path.DirectorySeparatorChar;
            _dictionary = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "dictionary.json"), Encoding.UTF8));
        }

        public void Handle(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                string baseUrl = request.Url.GetLeftPart(UriPartial.Authority) + "/";
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                if (path.StartsWith("/files/", StringComparison.Ordinal))
                {
                    ServeFile(context, path.Substring("/files/".Length));
                }
                else if (path == "/api/Speaker/GetSpeakerMusice")
                {
                    // TTS stand-in: every text "speaks" the blank placeholder.
                    SendFile(context, Path.Combine(_filesDir, "placeholder.mp3"));
                }
                else if (path.StartsWith("/api/", StringComparison.Ordinal))
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    JObject model = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                    Answer(context, path.Substring("/api/".Length), model, baseUrl);
                }
                else
                {
                    SendNotFound(context);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    SendJson(context, 500, new JValue(ex.Message));
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private void Answer(HttpListenerContext context, string apiName, JObject model, string baseUrl)
        {
            if (apiName == "翻译")
            {
                SendJson(context, 0, new JValue(WordAudioUrl(baseUrl, (string)model["w"] ?? "")));
                return;
            }
            bool isHistory = HistoryApis.Contains(apiName);
            if (!isHistory && apiName != "ApiGetWWord")
            {
                SendJson(context, 404, new JValue("unknown api " + apiName));
                return;
            }
            if (string.IsNullOrEmpty((string)model["token"]))
            {
                SendJson(context, 401, new JValue("token required"));
                return;
            }
            SendJson(context, 0, isHistory ? History(model) : Translate(model, baseUrl));
        }

        /// <summary>
        /// Stores the attempt when the body carries score_result, then answers {best, last} for the
        /// (exam_attend_id, item_id) pair, or null when it has no history.
        /// </summary>
        private JToken History(JObject model)
        {
            string key = (string)model["exam_attend_id"] + "|" + (string)model["item_id"];
            lock (_history)
            {
                JToken scoreResult = model["score_result"];
                if (scoreResult != null && scoreResult.Type != JTokenType.Null)
                {
                    List<JObject> attempts;
                    if (!_history.TryGetValue(key, out attempts))
                        _history[key] = attempts = new List<JObject>();
                    attempts.Add(new JObject
                    {
                        ["exam_score"] = (int)Math.Round(model.Value<double?>("exam_score") ?? 0),
                        ["user_answer"] = model["user_answer"]?.DeepClone() ?? "",
                        ["score_result"] = scoreResult.DeepClone()
                    });
                }
                List<JObject> list;
                if (!_history.TryGetValue(key, out list))
                    return JValue.CreateNull();
                JObject best = list[0];
                foreach (var attempt in list)
                {
                    if ((int)attempt["exam_score"] > (int)best["exam_score"])
                        best = attempt;
                }
                return new JObject { ["best"] = best.DeepClone(), ["last"] = list[list.Count - 1].DeepClone() };
            }
        }

        /// <summary>
        /// Looks the word up in dictionary.json: Retdata{symbols[...]}, no symbols for an unknown word.
        /// </summary>
        private JToken Translate(JObject model, string baseUrl)
        {
            string word = ((string)model["w"] ?? "").Trim().ToLowerInvariant();
            var symbols = new JArray();
            var entry = _dictionary[word] as JObject;
            if (entry != null)
            {
                string mp3 = WordAudioUrl(baseUrl, word);
                symbols.Add(new JObject
                {
                    ["ph_en"] = entry["ph_en"],
                    ["ph_am"] = entry["ph_am"],
                    ["ph_en_mp3"] = mp3,
                    ["ph_am_mp3"] = mp3,
                    ["ph_tts_mp3"] = mp3,
                    ["parts"] = entry["parts"]
                });
            }
            return new JObject { ["symbols"] = symbols };
        }

        private static string WordAudioUrl(string baseUrl, string word)
        {
            return baseUrl + "files/words/" + Uri.EscapeDataString(word) + ".mp3";
        }

        /// <summary>
        /// A file under files/; a missing audio file answers the blank audio of its kind, a missing
        /// picture the blank picture.
        /// </summary>
        private void ServeFile(HttpListenerContext context, string relativePath)
        {
            string fullPath = Path.GetFullPath(Path.Combine(_filesDir, relativePath));
            if (!fullPath.StartsWith(_filesDir, StringComparison.Ordinal))
            {
                SendNotFound(context);
                return;
            }
            if (!File.Exists(fullPath))
            {
                string extension = Path.GetExtension(fullPath).ToLowerInvariant();
                if (extension == ".mp3" || extension == ".wav")
                    fullPath = Path.Combine(_filesDir, "placeholder" + extension);
                else if (PictureExtensions.Contains(extension))
                    fullPath = Path.Combine(_filesDir, "placeholder.png");
                else
                {
                    SendNotFound(context);
                    return;
                }
            }
            SendFile(context, fullPath);
        }

        private static void SendFile(HttpListenerContext context, string fullPath)
        {
            byte[] bytes = File.ReadAllBytes(fullPath);
            Send(context, 200, ContentType(Path.GetExtension(fullPath)), bytes);
        }

        private static string ContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".mp3": return "audio/mpeg";
                case ".wav": return "audio/wav";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".bmp": return "image/bmp";
                case ".json": return "application/json; charset=utf-8";
                default: return "application/octet-stream";
            }
        }

        /// <summary>
        /// The RespCode answer {"retCode":..,"retData":..}, always HTTP 200 so the client reads the code.
        /// </summary>
        private static void SendJson(HttpListenerContext context, int retCode, JToken retData)
        {
            var answer = new JObject { ["retCode"] = retCode, ["retData"] = retData ?? JValue.CreateNull() };
            Send(context, 200, "application/json; charset=utf-8",
                Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)));
        }

        private static void SendNotFound(HttpListenerContext context)
        {
            Send(context, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] bytes)
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
