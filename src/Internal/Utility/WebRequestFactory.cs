/*
 * Creates the ad, audio clip, image, GIF, session, event and error request objects, passing each
 * the session repository together with its own URL, DTO or api key.
 */
#nullable enable
using Calrora.Internal.Dtos;
using Calrora.Internal.Interfaces;
using Calrora.Internal.Requests;

namespace Calrora.Internal.Utility
{
    /// <summary>
    /// Each call builds a new request object. All of them share the session repository passed to
    /// the constructor, or the one Init made when null was passed.
    /// </summary>
    public class WebRequestFactory : IWebRequestFactory
    {
        private readonly ISessionRepository? givenSessionRepository;
        /// <summary>
        /// Looked up on every access rather than stored, so with a null argument each request gets
        /// whatever CalroraPluginController.SessionRepository holds when that request is created.
        /// </summary>
        private ISessionRepository sessionRepository => givenSessionRepository ?? CalroraPluginController.SessionRepository;

        public WebRequestFactory(ISessionRepository? sessionRepository)
        {
            givenSessionRepository = sessionRepository;
        }

        public IAdWebRequest CreateAdWebRequest(AdRequestDto adRequestDto, string apiKey) => new AdWebRequest(sessionRepository, adRequestDto, apiKey);
        public IAudioClipWebRequest CreateAudioClipWebRequest(string url, string mimeType) => new AudioClipWebRequest(sessionRepository, url, mimeType);
        public IImageWebRequest CreateImageWebRequest(string url) => new ImageWebRequest(sessionRepository, url);
        public IGifWebRequest CreateGifWebRequest(string url) => new GifWebRequest(sessionRepository, url);
        public ISessionWebRequest CreateSessionWebRequest(SessionRequestDto sessionRequestDto, string apiKey) => new SessionWebRequest(sessionRepository, sessionRequestDto, apiKey);
        public IWebRequest CreateEventWebRequest(string url, string apiKey) => new EventWebRequest(sessionRepository, url, apiKey);
        /// <summary>
        /// The error request takes the api key before the DTO, unlike the ad and session requests.
        /// </summary>
        public IWebRequest CreateErrorWebRequest(ErrorRequestDto errorRequestDto, string apiKey) => new ErrorWebRequest(sessionRepository, apiKey, errorRequestDto);
    }
}
