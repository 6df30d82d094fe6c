/*
 * Sends JSON POST requests and merges transport and server errors into one result. SendRequest
 * serializes the request, builds the headers, awaits the client, then GetResult decides success
 * and joins the error text through NetworkTools.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static ElsaZo.NetworkProtocol;

namespace ElsaZo
{
    public class NetworkService
    {
        private readonly NetworkClient networkClient;

        public NetworkService(NetworkClient client) => networkClient = client;

        /// <summary>
        /// The payload is returned even when isSucess is false, if a body was parsed; Data?.data
        /// gives null when nothing was parsed.
        /// </summary>
        public async Task<(bool isSucess, string error, T response)> SendRequest<T>(RequestBase request, string token) where T : class
        {
            var jsonData = JsonConvert.SerializeObject(request);
            var responseReceived = await networkClient.SendPostJson<ResponseBase<T>>(request.GetApi(), GetReqHeaders(token), jsonData);
            var (isSucess, responseError) = GetResult(responseReceived.Error, responseReceived.Data);
            return (isSucess, responseError, responseReceived.Data?.data);
        }
        private Dictionary<string, string> GetReqHeaders(string token)
        {
            var headers = NetworkTools.GetJsonHeaders();
            // A null or empty token sends only the two JSON headers.
            if (!string.IsNullOrEmpty(token))
            {
                headers.Add(RequestField.TOKEN, token);
            }
            return headers;
        }
        private (bool, string) GetResult<T>(string requestError, ResponseBase<T> response)
        {
            // requestError is checked first, so isOkay is read only when the transport reported no
            // error.
            var isSucess = string.IsNullOrEmpty(requestError) && response.isOkay;
            var error = string.Empty;
            if (!isSucess)
            {
                error = NetworkTools.AggregateError(requestError, response?.error);
            }
            return (isSucess, error);
        }
    }
}
