/*
 * Sends a JSON string as a POST body through UnityWebRequest and turns the reply into a typed
 * object. A failed request returns an error text built from Unity's error and the response body,
 * with no data. A successful reply is parsed as JSON and passed to ContentParser.Parse, so the
 * result type follows that parser's field-name matching rules.
 */
using System;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace ElsaZo
{
	public class NetworkClient
	{
		readonly ContentParser contentParser;
		readonly Uri baseAddress;
		readonly int timeoutSec;

		public NetworkClient(ContentParser contentParser, string baseAddress, int timeoutSec)
		{
			this.contentParser = contentParser;
			this.baseAddress = new Uri(baseAddress);
			this.timeoutSec = timeoutSec;
		}

		/// <summary>
		/// headers must not be null, since it is enumerated directly. A reply body that is not
		/// valid JSON makes JToken.Parse throw rather than return an error.
		/// </summary>
		public async Task<(string Error, T Data)> SendPostJson<T>(string api, System.Collections.Generic.Dictionary<string, string> headers, string data) where T : class
		{
			var uri = new Uri(this.baseAddress, api);
			using (UnityWebRequest www = new UnityWebRequest(uri)
			{
				method = "POST",
				timeout = this.timeoutSec
			})
			{
				foreach (var keyValuePair in headers)
				{
					www.SetRequestHeader(keyValuePair.Key, keyValuePair.Value);
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
				www.uploadHandler = new UploadHandlerRaw(bytes);
				www.downloadHandler = new DownloadHandlerBuffer();
				await NetworkTools.WrapAsAwaitable(www.SendWebRequest());
				if (www.result != UnityWebRequest.Result.Success)
				{
					return (Error: NetworkTools.AggregateError(new string[] { www.error, www.downloadHandler.text }), Data: default(T));
				}
				Newtonsoft.Json.Linq.JToken jToken = Newtonsoft.Json.Linq.JToken.Parse(www.downloadHandler.text);
				return (Error: null, Data: this.contentParser.Parse<T>(jToken));
			}
		}
	}
}
