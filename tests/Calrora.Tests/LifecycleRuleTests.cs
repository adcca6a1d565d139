/*
 * Drives the plug-in's controllers through an engine host and hand-made fakes to check behaviour
 * around their lifetimes. It covers an init callback that arrives after a scene load has removed
 * the plug-in, caching rounds that overlap later sessions, and open-measurement events of an ad
 * without verification nodes. It also checks that a destroyed tracking controller unsubscribes.
 * The Engine collection keeps these tests from running in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calrora.Internal;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// What the plug-in's parts do across scene loads, sessions, ads and teardown: a plug-in gone
    /// before Init, the caching rounds, the measurement queue and the tracking handlers.
    /// </summary>
    [Collection("Engine")]
    public class LifecycleRuleTests
    {
        [Fact]
        public void APluginUnloadedBeforeInitIsNotSetUpWhenInitCompletes()
        {
            RuleTests.FreshEngine();
            var pluginObject = new GameObject("CalroraPlugin");
            // The object stays inactive while its private fields are set, because Unity defers
            // Awake on an inactive object until it is activated. The component therefore starts
            // with its audio source and both banners in place.
            pluginObject.SetActive(false);
            var plugin = pluginObject.AddComponent<CalroraPlugin>();
            EngineHost.SetField(plugin, "audioSource", pluginObject.AddComponent<AudioSource>());
            EngineHost.SetField(plugin, "mediumRectangleBanner", pluginObject.AddComponent<PlaybackRuleTests.SlotBanner>());
            EngineHost.SetField(plugin, "mobileLeaderboardBanner", pluginObject.AddComponent<PlaybackRuleTests.SlotBanner>());
            pluginObject.SetActive(true);
            var initialized = 0;
            plugin.OnInitialized = () => initialized++;

            // Loading another scene destroys this object, and the frame lets the load finish
            // before the static init callback fires. A count of zero shows the destroyed plug-in
            // no longer reacts.
            SceneManager.LoadScene("NextScene");
            EngineHost.RunFrame();
            CalroraPluginController.OnInitCompletedSuccesfully?.Invoke();
            Assert.Equal(0, initialized);
        }

        [Fact]
        public void CachingRunsOneRoundAtATimeAndALaterSessionAddsNoHandlers()
        {
            var host = RuleTests.FreshEngine();
            var repository = Fake.Of<ISessionRepository>(out var session);
            session.On(nameof(ISessionRepository.GetAdUnitIdsWithCachedEnabled), _ => new[] { "unit-a", "unit-b" });
            session.On(nameof(ISessionRepository.GetCachedAdInterval), _ => (double?)0);
            session.On(nameof(ISessionRepository.GetCachedAdMaxRetries), _ => 3);
            var answers = new List<Action<IInternalAdSequence, AdRequestResult>>();
            var requests = Fake.Of<IRequestController>(out var requestsFake);
            requestsFake.On(nameof(IRequestController.GetAdResponseWithCompletion), arguments =>
            {
                // The fourth argument is the completion callback, which is kept for the test to
                // answer later. The empty enumerator ends the request coroutine at once, so every
                // request stays in flight until answered.
                answers.Add((Action<IInternalAdSequence, AdRequestResult>)arguments[3]);
                return Enumerable.Empty<object>().GetEnumerator();
            });
            var ads = Fake.Of<IAdController>(out var adsFake);
            var handler = Fake.Of<IExceptionHandler>();
            var caching = new AdCachingController(repository, new AdStorageService(), requests, new CoroutineUtility(handler), host,
                Fake.Of<IOsPlugin>(), Fake.Of<ILocationService>(), Fake.Of<IAdCreationUtility>(), ads, Fake.Of<ITimer>(), Fake.Of<IFrequencyCapHandler>());
            // The session-completed callback lives in a non-public static field, so it is read by
            // reflection and then invoked as a finished session would invoke it.
            var sessionCompleted = (Action)typeof(SessionController)
                .GetField(nameof(SessionController.OnSessionRequestCompleted), BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The delegate is read anew on every call, since the controller may add or remove its
            // handler between calls.
            Action<AdSequence, InternalAdPlaybackStatus> CycleCompleted() =>
                adsFake.Event<Action<AdSequence, InternalAdPlaybackStatus>>(nameof(IAdController.OnAdCycleCompleted));

            try
            {
                // Two sessions and an ad cycle while the first round's requests are in flight.
                sessionCompleted();
                sessionCompleted();
                // Two sessions leave exactly one handler on the cycle-completed event. Finishing a
                // cycle while the first round runs adds no requests: there are two answers, one
                // for each cached unit.
                Assert.Single(CycleCompleted().GetInvocationList());
                CycleCompleted()(null, InternalAdPlaybackStatus.Finished);
                Assert.Equal(2, answers.Count);

                // Both fail: the round ends once, and a single retry round asks again.
                answers[0](null, AdRequestResult.Failed);
                answers[1](null, AdRequestResult.Failed);
                // Each of the two units is asked once more, so one retry round was started, not
                // one per failure.
                Assert.Equal(4, answers.Count);
            }
            finally
            {
                // OnDestroy releases the controller's subscriptions so it does not outlive the
                // test.
                caching.OnDestroy();
            }
        }

        [Fact]
        public void EventsOfAnAdThatIsNotMeasuredAreNotReplayedForTheNext()
        {
            var osPlugin = Fake.Of<IOsPlugin>(out var device);
            var recorded = new List<TrackingEvent>();
            device.On(nameof(IOsPlugin.StartOpenMeasurementSDK), _ => true);
            device.On(nameof(IOsPlugin.RecordEvent), arguments =>
            {
                recorded.Add((TrackingEvent)arguments[0]);
                return true;
            });
            var ads = Fake.Of<IAdController>(out var adsFake);
            var tracking = Fake.Of<ITrackingEventController>(out var trackingFake);
            new OpenMeasurementController(ads, tracking, Fake.Of<IExceptionHandler>(), Fake.Of<ISessionRepository>(), osPlugin,
                Fake.Of<IOsPluginController>(), Fake.Of<IApplicationUtility>());

            // Builds a VAST ad with the given verification nodes: the first ad gets none, the
            // second gets one.
            IInternalAudioAd Ad(params IVerificationNode[] nodes)
            {
                var ad = Fake.Of<IInternalAudioAd>(out var fake);
                fake.Set(nameof(IInternalAudioAd.VerificationType), VerificationType.VAST);
                fake.Set(nameof(IInternalAudioAd.VerificationNodes), nodes);
                fake.Set(nameof(IInternalAudioAd.Features), RuleTests.Ad(2000, 3600000).Features);
                return ad;
            }

            var started = adsFake.Event<Action<IInternalAudioAd>>(nameof(IAdController.OnAdInCycleStarted));
            var fired = trackingFake.Event<Action<TrackingEvent>>(nameof(ITrackingEventController.OnTrackingEventFired));
            started(Ad());
            fired(TrackingEvent.Impression);
            adsFake.Event<Action<InternalAdPlaybackStatus>>(nameof(IAdController.OnAdInCycleCompleted))(InternalAdPlaybackStatus.Finished);
            started(Ad(Fake.Of<IVerificationNode>()));
            fired(TrackingEvent.Start);
            // The first ad's impression is not recorded for it, nor replayed when the measured ad
            // starts. Only the second ad's start event reaches RecordEvent.
            Assert.Equal(new[] { TrackingEvent.Start }, recorded);
        }

        [Fact]
        public void ADestroyedTrackingControllerLeavesTheEventsItListenedTo()
        {
            var host = RuleTests.FreshEngine();
            var requests = Fake.Of<IRequestController>(out var requestsFake);
            var player = Fake.Of<IPlaybackController>(out var playerFake);
            var ui = Fake.Of<IUIController>(out var uiFake);
            var handler = Fake.Of<IExceptionHandler>();
            var tracking = new TrackingEventController(host, Fake.Of<IWebRequestFactory>(), requests, player, Fake.Of<IAdController>(), ui,
                Fake.Of<IClickthroughController>(), new CalroraSettings(), handler, new ApplicationUtility(), new CoroutineUtility(handler),
                Fake.Of<IAdCachingController>());

            // The constructor subscribed to the fakes' events, so null afterwards means every
            // handler was removed again.
            tracking.OnDestroy();
            Assert.Null(requestsFake.Event<Action>(nameof(IRequestController.OnAdRequestStarted)));
            Assert.Null(uiFake.Event<Action<bool>>(nameof(IUIController.OnBannerImageDisplayed)));
            Assert.Null(playerFake.Event<Action>(nameof(IPlaybackController.OnAdMuted)));
            Assert.Null(playerFake.Event<Action>(nameof(IPlaybackController.OnAdUnmuted)));
        }
    }
}
