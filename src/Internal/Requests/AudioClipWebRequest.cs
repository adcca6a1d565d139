using UnityEngine;
using UnityEngine.Networking;

namespace Calrora.Internal.Requests
{
    /// <summary>
    /// Class handles fetching an AudioClip from an audio URL provided from an AdDto.
    /// </summary>
    internal class AudioClipWebRequest : WebRequest, IAudioClipWebRequest
    {
        
        private const string MpegMimeType = "audio/mpeg";
        private const string OggMimeType = "audio/ogg";
        private const string WavMimeType = "audio/wav";
        
        public static AudioClip audioClipResponseOverride;

        internal AudioClipWebRequest(ISessionRepository repository, string url, string mimeType)
            : base(repository.GetRequestTimeout())
        {
            // mimeType must match one of the three constants exactly (case-sensitive). Anything
            // else maps to AudioType.UNKNOWN.
            unityWebRequest = UnityWebRequestMultimedia.GetAudioClip(url, GetAudioType(mimeType));
            ((DownloadHandlerAudioClip) unityWebRequest.downloadHandler).streamAudio = true;
            if (!string.IsNullOrEmpty(repository.GetUserAgent()))
            {
                SetHeader(UserAgentHeader, repository.GetUserAgent());
            }
        }

        /// <summary>
        /// Only safe to call after request has succeeded.
        /// May throw <see cref="AudioClipFailedDecodeException" /> depending on certain conditions.
        /// </summary>
        public AudioClip GetAudioClip()
        {
            // Each check rejects a clip that exists but cannot play: no clip, zero length, zero
            // frequency or zero channels.
            AudioClip audioClip = ((DownloadHandlerAudioClip) unityWebRequest.downloadHandler).audioClip;
            if (audioClip == null)
            {
                throw new AudioClipFailedDecodeException("Audio clip is null.");
            }
            if (audioClip.length == 0)
            {
                throw new AudioClipFailedDecodeException("Audio clip length is 0.");
            }
            if (audioClip.frequency == 0)
            {
                throw new AudioClipFailedDecodeException("Audio clip frequency is 0.");
            }
            if (audioClip.channels == 0)
            {
                throw new AudioClipFailedDecodeException("Audio clip has 0 channels.");
            }
            return audioClip;
        }

        /// <summary>
        /// Provides a standardized result of the request. Because UnityWebRequest provides both a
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
        
        private AudioType GetAudioType(string mimeType)
        {
            switch (mimeType)
            {
                case MpegMimeType:
                    return AudioType.MPEG;
                case OggMimeType:
                    return AudioType.OGGVORBIS;
                case WavMimeType:
                    return AudioType.WAV;
                default:
                    return AudioType.UNKNOWN;
            }
        }
    }
}
