using UnityEngine;
using UnityEngine.Networking;

namespace Calrora.Internal.Requests
{
    /// <summary>
    /// Class handles fetching a texture from an image URL provided by an AdDto.
    /// </summary>
    internal class ImageWebRequest : WebRequest, IImageWebRequest
    {
        public static Texture2D imageResponseOverride;
        
        internal ImageWebRequest(ISessionRepository repository, string url) : base(repository.GetRequestTimeout())
        {
            unityWebRequest = UnityWebRequestTexture.GetTexture(url);
            if (!string.IsNullOrEmpty(repository.GetUserAgent()))
            {
                SetHeader(UserAgentHeader, repository.GetUserAgent());
            }
        }

        /// <summary>
        /// Only safe to call after request has succeeded.
        /// </summary>
        public Texture2D GetImage()
        {
            // A zero-width or zero-height texture is returned as null, so callers only need a null
            // check.
            Texture2D image = DownloadHandlerTexture.GetContent(unityWebRequest);
            if (image == null)
            {
                return null;
            }
            return image.width == 0 || image.height == 0 ? null : image;
        }

        /// <summary>
        /// Provides a standardized result of the request. Because UnityWebRequest provides both an
        /// Error and Success state with multiple cases for error, this allows a singular return type.
        /// </summary>
        public override RequestResult GetRequestResult()
        {
            // Connection failures and HTTP error status codes both count as Failed.
            if (unityWebRequest.isNetworkError || unityWebRequest.isHttpError)
            {
                return RequestResult.Failed;
            }
            return RequestResult.Success;
        }
    }
}
