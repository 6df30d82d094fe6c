namespace ElsaZo
{
    public partial class NetworkProtocol
    {
        /// <summary>
        /// Header names sent with every request; the token header carries the login token.
        /// </summary>
        public static class RequestField
        {
            public const string TOKEN = "x-access-token";
            public const string ACCEPT = "Accept";
            public const string CONTENT_TYPE = "Content-Type";
        }

        public static class ReqFormatFlag
        {
            public const string JSON = "application/json";
        }

        /// <summary>
        /// Keys of each entry of the content array: the field to set and the data to parse into it.
        /// </summary>
        public static class GameDefaultPath
        {
            public const string key = "key";
            public const string data = "data";
        }
    }
}
