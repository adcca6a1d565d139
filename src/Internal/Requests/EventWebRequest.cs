namespace Calrora.Internal.Requests
{
    /// <summary>
    /// Class handles interfacing with UnityWebRequest used to communicate with the Calrora backend.
    /// </summary>
    internal class EventWebRequest : WebRequest
    {
        /// <summary>
        /// A plain GET to the given event URL. No API key or session headers are sent.
        /// </summary>
        internal EventWebRequest(ISessionRepository repository, string eventUrl, string apiKey) 
            : base(eventUrl, GetMethodProtocol, repository.GetRequestTimeout())
        {
            if (!string.IsNullOrEmpty(repository.GetUserAgent()))
            {
                SetHeader(UserAgentHeader, repository.GetUserAgent());
            }
            SetHeader(ContentTypeHeader, ContentTypeJson);
        }
    }
}
