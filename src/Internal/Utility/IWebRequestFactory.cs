/*
 * Creates each kind of web request: ad, session, event and error requests carry the API key, while
 * audio, image and GIF downloads take a URL, with a MIME type added for audio.
 */
using Calrora.Internal.Dtos;

namespace Calrora.Internal.Utility
{
    public interface IWebRequestFactory
    {
        IAdWebRequest CreateAdWebRequest(AdRequestDto adRequestDto, string apiKey);
        IAudioClipWebRequest CreateAudioClipWebRequest(string url, string mimeType);
        IImageWebRequest CreateImageWebRequest(string url);
        IGifWebRequest CreateGifWebRequest(string url);
        ISessionWebRequest CreateSessionWebRequest(SessionRequestDto sessionRequestDto, string apiKey);
        IWebRequest CreateEventWebRequest(string url, string apiKey);
        IWebRequest CreateErrorWebRequest(ErrorRequestDto errorRequestDto, string apiKey);
    }
}
