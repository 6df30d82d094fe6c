// Stand-in for the EvtSource event-stream reader, which is not served in the form the runtime
// calls: it reads a server-sent event stream for real over HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EvtSource
{
    public class EventSourceMessageEventArgs : EventArgs
    {
        public EventSourceMessageEventArgs(string message) { Message = message; }

        public string Message { get; }
    }

    public class DisconnectEventArgs : EventArgs
    {
        public DisconnectEventArgs(int reconnectDelay) { ReconnectDelay = reconnectDelay; }

        /// <summary>Milliseconds to wait before starting again.</summary>
        public int ReconnectDelay { get; }
    }

    public class EventSourceReader : IDisposable
    {
        // The same header that ElsaZo.NetworkProtocol.RequestField.TOKEN names.
        const string TokenHeader = "x-access-token";
        const int ReconnectDelay = 1000;

        readonly Uri uri;
        readonly string token;
        readonly HttpClient client;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public event EventHandler<EventSourceMessageEventArgs> MessageReceived;
        public event EventHandler<DisconnectEventArgs> Disconnected;

        /// <summary>
        /// A null handler reads through the framework's default one.
        /// </summary>
        public EventSourceReader(Uri uri, string token, HttpMessageHandler handler)
        {
            this.uri = uri;
            this.token = token;
            client = handler == null ? new HttpClient() : new HttpClient(handler);
            client.Timeout = Timeout.InfiniteTimeSpan;
        }

        public bool IsDisposed { get; private set; }

        public void Start()
        {
            _ = Task.Run(Read);
        }

        async Task Read()
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, uri);
                request.Headers.Accept.ParseAdd("text/event-stream");
                request.Headers.TryAddWithoutValidation(TokenHeader, token);
                using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                response.EnsureSuccessStatusCode();
                using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cancel.Token));
                var data = new List<string>();
                string line;
                while ((line = await reader.ReadLineAsync(cancel.Token)) != null)
                {
                    // A blank line ends an event; its data lines are joined by newlines.
                    if (line.Length == 0 && data.Count > 0)
                    {
                        MessageReceived?.Invoke(this, new EventSourceMessageEventArgs(string.Join("\n", data)));
                        data.Clear();
                    }
                    else if (line.StartsWith("data:"))
                    {
                        data.Add(line.Substring(line.StartsWith("data: ") ? 6 : 5));
                    }
                }
            }
            catch (Exception)
            {
                // A failed or refused connection is a disconnect like a stream that ends.
            }
            if (!IsDisposed)
            {
                Disconnected?.Invoke(this, new DisconnectEventArgs(ReconnectDelay));
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
            cancel.Cancel();
            client.Dispose();
        }
    }
}
