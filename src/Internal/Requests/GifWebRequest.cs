using UnityEngine.Networking;

namespace Calrora.Internal.Requests
{
    /// <summary>
    /// Class handles fetching a GIF url for Non-Webview platforms (Gifs to be played by SDK itself).
    /// </summary>
    internal class GifWebRequest : WebRequest, IGifWebRequest
    {
        public static byte[] gifDataResponseOverride;

        internal GifWebRequest(ISessionRepository repository, string url) : base(repository.GetRequestTimeout())
        {
            // A texture request is used, but GifHandler decodes the raw bytes itself through
            // GetDownloadedData.
            unityWebRequest = UnityWebRequestTexture.GetTexture(url);
            if (!string.IsNullOrEmpty(repository.GetUserAgent()))
            {
                SetHeader(UserAgentHeader, repository.GetUserAgent());
            }
        }

        /// <summary>
        /// Only safe to call after request has succeeded.
        /// </summary>
        public byte[] GetDownloadedData()
        {
            // Raw downloaded bytes, not decoded. GifHandler treats null or empty data as a
            // failure.
            return unityWebRequest.downloadHandler.data;
        }

        /// <summary>
        /// Provides a standardized result of the request. Because UnityWebRequest provides both an
        /// Error and Success state with multiple cases for error, this allows a singular return type.
        /// </summary>
        public override RequestResult GetRequestResult()
        {
            if (unityWebRequest.isNetworkError || unityWebRequest.isHttpError)
            {
                return RequestResult.Failed;
            }
            return RequestResult.Success;
        }
    }
}
