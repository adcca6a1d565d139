using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Requests
{
    /// <summary>
    /// Class handles interfacing with UnityWebRequest used to communicate with the Calrora backend.
    /// </summary>
    internal class SessionWebRequest : WebRequest, ISessionWebRequest
    {
        public static SessionDto sessionDtoOverride;
        
        private const string SessionUrl = "https://sdk.backend.example/v2/sessions";

        /// <summary>
        /// The URL is fixed rather than read from the repository, and session headers are not
        /// added, unlike the ad and error requests.
        /// </summary>
        internal SessionWebRequest(ISessionRepository repository, SessionRequestDto sessionRequestDto, string apiKey) 
            : base(SessionUrl, PostMethodProtocol, repository.GetRequestTimeout())
        {
            if (!string.IsNullOrEmpty(repository.GetUserAgent()))
            {
                SetHeader(UserAgentHeader, repository.GetUserAgent());
            }
            SetHeader(ContentTypeHeader, ContentTypeJson);
            SetHeader(ApiKeyHeader, apiKey);
            SetBody(CalroraJsonUtility.ToJson(sessionRequestDto));
            CreateDownloadHandler();
        }

        /// <summary>
        /// Only safe to call after request has succeeded.
        /// </summary>
        public SessionDto GetSessionDto()
        {
            // Parses the full response body on every call.
            return CalroraJsonUtility.FromJson<SessionDto>(unityWebRequest.downloadHandler.text);
        }
    }
}
