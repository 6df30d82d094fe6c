/*
 * Declares the request and response shapes for the game server. Each request type carries its API
 * path through RequestBase, and its public readonly fields hold the values it sends. Response
 * types mark their fields with DataContract and DataMember and start them at null or default until
 * a reply fills them. ResponseBase wraps a payload with a success flag and an error.
 * GameCommonResponse pairs a call's result with a diff for the user's state.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace ElsaZo
{
    public partial class NetworkProtocol
    {
        /// <summary>
        /// Subclasses fix the path in their constructor, so each request type always targets one
        /// endpoint.
        /// </summary>
        public abstract class RequestBase
        {
            readonly string api;

            public RequestBase(string api) { this.api = api; }

            public string GetApi() { return api; }
        }

        public class LoginRequest : RequestBase
        {
            public readonly string username;
            public readonly string password;

            public LoginRequest(string username, string password) : base("/account/login") { this.username = username; this.password = password; }
        }

        [DataContract]
        public class LoginResponse
        {
            [DataMember]
            public string token = null;
        }

        public class GameLoginRequest : RequestBase
        {
            public readonly string deviceId;

            public GameLoginRequest(string deviceId) : base("/game/login") { this.deviceId = deviceId; }
        }

        [DataContract]
        public class GameLoginResponse<T>
        {
            [DataMember]
            public T user = default;
            [DataMember]
            public string token = null;
        }

        public class RemoveUserRequest : RequestBase
        {
            public readonly string deviceId;

            public RemoveUserRequest(string deviceId) : base("/game/user/remove") { this.deviceId = deviceId; }
        }

        [DataContract]
        public class RemoveUserResponse
        {
            [DataMember]
            public string userId = null;
        }

        public class GetSchemaRequest : RequestBase
        {
            public GetSchemaRequest() : base("/admin/schema/get") { }
        }

        [DataContract]
        public class GetSchemaResponse
        {
            [DataMember]
            public System.Collections.Generic.List<JObject> templates = default;
            [DataMember]
            public JObject userTemplate = default;
        }

        public class GetContentRequest : RequestBase
        {
            public GetContentRequest() : base("/game/content/get") { }
        }

        [DataContract]
        public class GetContentResponse
        {
            [DataMember]
            public JArray content = null;
        }


        [DataContract]
        public class ResponseBase<T>
        {
            [DataMember]
            public bool isOkay = false;
            [DataMember]
            public string error = null;
            [DataMember]
            public T data = default;
        }
        /// <summary>
        /// Takes any API path, so one request type serves every game call that returns a
        /// GameCommonResponse.
        /// </summary>
        public class GameCommonRequest : RequestBase
        {
            public GameCommonRequest(string api) : base(api) { }
        }

        [DataContract]
        public class GameCommonResponse<T, V>
        {
            [DataMember]
            public T result = default;
            [DataMember]
            public V diff = default;
        }
    }
}
