// Stand-in for UnityWebRequest: real HTTP on HttpClient, finishing on its own in the background.
// Only what the game calls.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler { public byte[] data { get; protected set; } }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
    public class DownloadHandler { public string text { get; internal set; } = ""; }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private volatile bool done;
        public override bool isDone { get => done; internal set => done = value; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// Every request in this stub times out after ten seconds; UnityWebRequest has no timeout
        /// unless its timeout property is set.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; }
        public string method { get; }
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    var msg = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null)
                        msg.Content = new ByteArrayContent(uploadHandler.data);
                    foreach (var h in headers)
                        if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using var response = await client.SendAsync(msg);
                    responseCode = (long)response.StatusCode;
                    string body = await response.Content.ReadAsStringAsync();
                    if (downloadHandler != null) downloadHandler.text = body;
                    if (responseCode >= 400)
                    {
                        error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                        result = Result.ProtocolError;
                    }
                    else result = Result.Success;
                }
                catch (Exception e)
                {
                    error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
                    result = Result.ConnectionError;
                }
                op.isDone = true;
            });
            return op;
        }

        /// <summary>
        /// Does nothing in this stub; UnityWebRequest's Dispose releases the request and its
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }
}
