/*
 * Sends EventWebRequest, ErrorWebRequest and media requests to a local backend and to bare
 * loopback sockets. It drains each Send enumerator to completion and then checks the RequestResult
 * it reports and the media it decodes. Timeouts come from the one-second request timeout saved in
 * PlayerPrefs before the repository reads it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AdServer;
using Calrora.Internal;
using Calrora.Internal.Dtos;
using Calrora.Internal.Requests;
using Calrora.Internal.Utility;
using UnityEngine;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// How a finished web request is judged: backend status codes, network failures and time-outs,
    /// and the media requests' plain success or failure.
    /// </summary>
    [Collection("Engine")]
    public class WebRequestRuleTests
    {
        [Fact]
        public void StatusCodesNetworkFailuresAndTimeoutsMapToRequestResults()
        {
            RuleTests.FreshEngine();
            using var backend = new Backend();
            var prefs = new PlayerPrefsUtility(new SemanticVersionManager());
            // One second keeps the time-out case below short; it is set before the repository is
            // built.
            PlayerPrefs.SetInt("Calrora_RequestTimeout", 1);
            var repository = new SessionRepository(prefs);
            // Accepts connections but never answers, so a request to it can end only by timing
            // out.
            using var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // Binding and then stopping frees a port that refuses connections, giving a plain
            // Failed rather than a Timeout.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();

            RequestResult Get(string url)
            {
                // The request is sent to completion before its result is read.
                var request = new EventWebRequest(repository, url, null);
                RuleTests.Drain(request.Send());
                return request.GetRequestResult();
            }

            Assert.Equal(RequestResult.Success, Get(backend.Url + "/events/ad-1/start"));
            Assert.Equal(RequestResult.NotFound, Get(backend.Url + "/events/ad-1"));
            // 405 is not one of the backend's codes.
            Assert.Equal(RequestResult.Unknown, Get(backend.Url + "/v2/sessions"));
            Assert.Equal(RequestResult.Failed, Get($"http://127.0.0.1:{closedPort}/events"));
            Assert.Equal(RequestResult.Timeout, Get($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/events"));
            // A request that has not finished reads as failed.
            Assert.Equal(RequestResult.Failed, new EventWebRequest(repository, backend.Url + "/events/ad-1/start", null).GetRequestResult());

            // An error report posted to the ad endpoint is no ad request.
            PlayerPrefs.SetString("Calrora_ErrorUrl", backend.Url + "/v2/aaf/requests");
            RequestResult Post(string apiKey)
            {
                // ErrorWebRequest posts to the error URL saved in PlayerPrefs, which now points at
                // the ad request endpoint.
                var request = new ErrorWebRequest(repository, apiKey, new ErrorRequestDto(new UnknownException("report"), null, null));
                RuleTests.Drain(request.Send());
                return request.GetRequestResult();
            }

            // With a valid key the body is rejected as invalid; with a wrong key the result is
            // IncorrectApiKey instead.
            Assert.Equal(RequestResult.InvalidBody, Post(AdServerHost.DefaultApiKey));
            Assert.Equal(RequestResult.IncorrectApiKey, Post("wrong-key"));
        }

        [Fact]
        public void MediaRequestsSucceedOrFailAndRejectMediaTheyCannotRead()
        {
            RuleTests.FreshEngine();
            using var backend = new Backend();
            var repository = new SessionRepository(new PlayerPrefsUtility(new SemanticVersionManager()));

            // Drains Send and hands back the same request with its concrete type, so the media
            // getters stay reachable.
            T Sent<T>(T request) where T : IWebRequest
            {
                RuleTests.Drain(request.Send());
                return request;
            }

            var audio = Sent(new AudioClipWebRequest(repository, backend.Url + "/media/audio/500.wav", "audio/wav"));
            Assert.Equal(RequestResult.Success, audio.GetRequestResult());
            // The 500 ms WAV decodes to a clip of 0.5 seconds, compared to two decimal places.
            Assert.Equal(0.5f, audio.GetAudioClip().length, 2);
            // The MIME type must match exactly; WAV bytes read as another type give no clip.
            var misnamed = Sent(new AudioClipWebRequest(repository, backend.Url + "/media/audio/500.wav", "audio/WAV"));
            Assert.Throws<AudioClipFailedDecodeException>(() => misnamed.GetAudioClip());
            // The 0 ms file makes the request itself report Failed.
            Assert.Equal(RequestResult.Failed, Sent(new AudioClipWebRequest(repository, backend.Url + "/media/audio/0.wav", "audio/wav")).GetRequestResult());

            var image = Sent(new ImageWebRequest(repository, backend.Url + "/media/banner/320x50.png"));
            Assert.Equal(RequestResult.Success, image.GetRequestResult());
            Assert.Equal(320, image.GetImage().width);
            // A GIF fetched as an image still completes, but yields no texture.
            Assert.Null(Sent(new ImageWebRequest(repository, backend.Url + "/media/banner/320x50.gif")).GetImage());
            // The 1x1 PNG download reports Failed, the same case the banner test relies on.
            Assert.Equal(RequestResult.Failed, Sent(new ImageWebRequest(repository, backend.Url + "/media/banner/1x1.png")).GetRequestResult());

            var gif = Sent(new GifWebRequest(repository, backend.Url + "/media/banner/320x50.gif"));
            Assert.Equal(RequestResult.Success, gif.GetRequestResult());
            // GifWebRequest keeps the raw downloaded bytes, which begin with the GIF89a header.
            Assert.Equal("GIF89a", Encoding.ASCII.GetString(gif.GetDownloadedData(), 0, 6));
            Assert.Equal(RequestResult.Failed, Sent(new GifWebRequest(repository, backend.Url + "/media/banner/1x1.gif")).GetRequestResult());
        }
    }
}
