// Stand-in for Unity's UnityEngine.Networking: the request is sent for real through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandlerRaw
    {
        internal readonly byte[] data;

        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandlerBuffer
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Lacks DataProcessingError, which Unity's Result also has.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Uri uri;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public UnityWebRequest(Uri uri) { this.uri = uri; }

        public string method { get; set; } = "GET";
        /// <summary>Seconds; 0 waits without limit.</summary>
        public int timeout { get; set; }
        public UploadHandlerRaw uploadHandler { get; set; }
        public DownloadHandlerBuffer downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            _ = Send(operation);
            return operation;
        }

        async Task Send(AsyncOperation operation)
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), uri);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data);
                }
                foreach (var header in headers)
                {
                    // Content headers such as Content-Type are refused on the request itself.
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                using var response = await client.SendAsync(message, cancel.Token);
                var body = await response.Content.ReadAsStringAsync(cancel.Token);
                if (downloadHandler != null)
                {
                    downloadHandler.text = body;
                }
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            operation.Complete();
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, whose Dispose releases the native request and
        /// by default its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
