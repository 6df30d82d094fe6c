/*
 * Wraps the request service and a server event stream behind one object for game code. Login must
 * come first: it stores the session token and user proxy and opens the event stream. LoadContent
 * and Request then send that token. Request also applies each reply's diff to the user proxy
 * through the supplied patch callback before returning the result. Event-stream messages are
 * forwarded through MessageReceived, and a disconnect schedules a restart after the delay the
 * reader reports.
 */
using System;
using System.Threading.Tasks;
using EvtSource;

namespace ElsaZo
{
	public class NetworkFacade<Proxy, User, Diff, Content> : IDisposable
	{
		EventSourceReader eventSourceReader;

		readonly NetworkService networkService;
		readonly ContentParser contentParser;

		readonly Func<User, Proxy> proxyFactory;
		readonly Action<Diff, Proxy> patchFactory;
		readonly string serverAddress;

		Proxy userProxy;
		Content gameContent;
		string gameToken;

		public event Action<string> MessageReceived;

		/// <summary>
		/// Throws until a successful Login has built the proxy.
		/// </summary>
		public Proxy UserProxy
		{
			get
			{
				if (this.userProxy == null)
				{
					throw new Exception("User is not ready!");
				}
				return this.userProxy;
			}
		}

		public Content GameContent
		{
			get
			{
				if (gameContent == null)
				{
					throw new Exception("Game content is not ready!");
				}
				return this.gameContent;
			}
		}

		public NetworkFacade(string serverAddress, int timeout, System.Func<User, Proxy> proxyFactory, Action<Diff,Proxy> patchFactory)
		{
			this.contentParser = new ContentParser();
			this.serverAddress = serverAddress;
			this.proxyFactory = proxyFactory;
			this.patchFactory = patchFactory;

			var networkClient = new NetworkClient(this.contentParser, serverAddress, timeout);
			this.networkService = new NetworkService(networkClient);
		}

		public async Task<(bool Result, string Error)> Login(string deviceId)
		{
			var request = new NetworkProtocol.GameLoginRequest(deviceId);
			// No token is sent with the login request itself.
			var response = await this.networkService.SendRequest<NetworkProtocol.GameLoginResponse<User>>(request, null);
			if (response.isSucess)
			{
				this.gameToken = response.response.token;
				// The factory turns the raw user from the reply into whatever proxy type the
				// caller works with.
				this.userProxy = this.proxyFactory(response.response.user);
				this.StartEvtSource();
			}
			return (response.isSucess, response.error);
		}

		public async Task<(bool Result, string Error)> LoadContent()
		{
			var request = new NetworkProtocol.GetContentRequest();
			var response = await this.networkService.SendRequest<NetworkProtocol.GetContentResponse>(request, this.gameToken);
			if (!response.isSucess)
			{
				return (false, response.error);
			}

			// The content array is read as key/data entries whose keys name fields of the Content
			// type.
			this.gameContent = this.contentParser.ParseContent<Content>(response.response.content);
			return (true, null);
		}

		public async Task<(bool Result, string Error, T Data)> Request<T>(NetworkProtocol.GameCommonRequest request) where T : class
		{
			var response = await this.networkService.SendRequest<NetworkProtocol.GameCommonResponse<T, Diff>>(request, this.gameToken);

			if(!response.isSucess)
			{
				return (false, response.error, default(T));
			}

			// The diff is applied before the result is returned, so callers see the user proxy
			// already updated.
			this.patchFactory(response.response.diff, this.userProxy);
			return (true, null, response.response.result);
		}

		/// <summary>
		/// Only unhooks and disposes the reader; the field keeps the disposed reader, which
		/// OnReconnect checks through IsDisposed.
		/// </summary>
		public void Dispose()
		{
			if (this.eventSourceReader == null)
			{
				return;
			}

			this.eventSourceReader.MessageReceived -= OnMessageReceived;
			this.eventSourceReader.Disconnected -= OnDisconnected;
			this.eventSourceReader.Dispose();
		}

		void OnMessageReceived(object sender, EvtSource.EventSourceMessageEventArgs e)
		{
			MessageReceived?.Invoke(e.Message);
		}

		void OnDisconnected(object sender, EvtSource.DisconnectEventArgs e)
		{
			// OnReconnect runs once the reader's reconnect delay has passed.
			Task.Delay(e.ReconnectDelay).GetAwaiter().OnCompleted(OnReconnect);
		}

		void StartEvtSource()
		{
			// A reader left by an earlier login is released first, so its messages are not doubled.
			this.Dispose();
			var connectUri = new Uri(serverAddress + "/admin/event_stream");

			// The reader is given the session token, so the stream is only opened after Login has
			// stored it.
			eventSourceReader = new EventSourceReader(connectUri, this.gameToken, null);
			eventSourceReader.MessageReceived += OnMessageReceived;
			eventSourceReader.Disconnected += OnDisconnected;

			eventSourceReader.Start();
		}

		void OnReconnect()
		{
			// A reader disposed during the delay, by Dispose or a later login, is not restarted.
			if (!this.eventSourceReader.IsDisposed)
			{
				this.eventSourceReader.Start();
			}
		}
	}
}
