/*
 * Checks the plug-in's public API through the example's commands. Assertions cover both the
 * callback and status lines printed and the HTTP requests the server logged, including their
 * bodies, status codes and tracking event paths. Request bodies are found by the unit id they
 * contain and then searched for JSON fragments, so fields such as amid, session, developer_data,
 * location and frequency counters are checked as text. Several tests wait for the acknowledged
 * event of ad-1, which is taken by the cached unit, before playing. The next ad played is then
 * ad-2, and tests rely on these ids in event paths and status lines.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The jobs of the public API, each run from the example's commands against the backend
    /// stand-in.
    /// </summary>
    public class PublicApiJobTests
    {
        [Fact]
        public void PlaysAnAdWithItsBannerFromRequestToFinished()
        {
            using var run = new ExampleRun();
            run.WaitFor("OnInitialized");
            run.WaitForServer("POST /v2/sessions");
            // The third word is passed on to the request and shows up as the "amid" field in its
            // body.
            run.Send("play skippable-rect 0-1-1");
            run.WaitFor("skippable-rect [ad-", 1);
            Assert.Contains("Started", run.WaitFor("OnAdPlaybackStatusChanged skippable-rect"));
            Assert.Contains("OnAdPaid skippable-rect", run.WaitFor("OnAdPaid"));
            var shown = run.Ask("show");
            Assert.Contains(shown, line => line.Contains("RectBannerImage texture 300x250"));
            Assert.Contains(shown, line => line.Contains("RectCountdownText text"));
            run.WaitFor("] Finished", seconds: 15);
            // The request is found by the unit id in its body, after the ad has finished.
            var request = run.WaitForServer("\"id\":\"skippable-rect\"");
            Assert.Contains("\"amid\":\"0-1-1\"", request);
            foreach (var trackingEvent in new[] { "impression", "start", "first_quartile", "midpoint", "third_quartile", "complete" })
            {
                // Each quartile and start event must be logged exactly once over the whole ad.
                run.WaitForServer("/" + trackingEvent + " ");
                Assert.Equal(1, run.CountServer("/" + trackingEvent + " "));
            }

            run.Send("play sequence-rect");
            // The sequence unit starts with two ad ids in one status line.
            Assert.Matches(@"\[ad-\d+,ad-\d+\] Started", run.WaitFor("OnAdPlaybackStatusChanged sequence-rect"));
            // The second paid callback belongs to the second ad and must end with 3.
            Assert.Matches(@"OnAdPaid sequence-rect ad-\d+ 3$", run.WaitFor("OnAdPaid sequence-rect", 2));
            // The second status line of the unit, allowed up to 20 seconds, must already be
            // Finished, so no other status came between Started and Finished.
            Assert.EndsWith("] Finished", run.WaitFor("OnAdPlaybackStatusChanged sequence-rect", 2, 20));
            Assert.Contains("\"moments\":[]", run.WaitForServer("\"id\":\"sequence-rect\""));
        }

        [Fact]
        public void InitialisesWhenTheGameCallsInitAndLaterStartsFromTheSavedSession()
        {
            using var first = new ExampleRun(new[] { "--manual-init" });
            first.Send("init");
            // The init command prints its result, which must be True.
            Assert.Equal("[Init] True", first.WaitFor("[Init]"));
            first.WaitFor("[Callback] OnInitialized");
            first.WaitForServer("POST /v2/sessions host=sdk.backend.example key=ok status=200");
            // Caching starts once the session is applied, so its request marks the saved prefs.
            first.WaitForServer("/acknowledged");
            // Caching starts only after the session's URLs are saved, so the saved prefs file must
            // hold the request URL.
            Assert.Contains(first.Server.BaseUrl + "/v2/aaf/requests", File.ReadAllText(Path.Combine(first.Folder, "playerprefs.json")));

            // The second run reuses the first run's folder and so its saved prefs.
            using var second = new ExampleRun(new[] { "--manual-init" }, first.Folder);
            // With its own server disposed, the second run's session request fails, yet init still
            // reports True.
            second.Server.Dispose();
            second.Send("init");
            Assert.Equal("[Init] True", second.WaitFor("[Init]"));
            // The error report of the failed session goes to the saved error endpoint.
            Assert.Contains("Session request failed", first.WaitForServer("POST /v2/errors key=ok"));
            second.Send("play skippable-rect");
            Assert.Contains("Started", second.WaitFor("OnAdPlaybackStatusChanged skippable-rect"));
            // The second run's ad request reaches the first server and carries the placeholder
            // session id.
            Assert.Contains("\"session\":{\"id\":\"SESSION_ID_NOT_AVAILABLE\"", first.WaitForServer("\"id\":\"skippable-rect\""));
        }

        [Fact]
        public void PausesAndResumesByTheApiWithTheAdsTimeHeld()
        {
            using var run = new ExampleRun();
            run.WaitForServer("/events/ad-1/acknowledged ");
            run.Send("play skippable-rect");
            run.WaitFor("[ad-2] Started");
            run.Ask("pause");
            Assert.Equal("[Callback] OnAdPaused PauseMethodCalled", run.WaitFor("OnAdPaused"));
            run.WaitFor("[ad-2] Paused");
            // Snapshot of the countdown lines, compared after a 5 second wait.
            var countdown = run.Ask("show").Where(line => line.Contains("RectCountdown")).ToArray();
            // A 5 second wait while paused still reports Paused, and the countdown lines must stay
            // identical.
            Assert.Contains("[Status] Paused", run.Ask("wait 5"));
            Assert.Equal(countdown, run.Ask("show").Where(line => line.Contains("RectCountdown")));
            Assert.Equal(0, run.Count("] Finished"));
            // Resuming returns Playing at once, and the ad then finishes.
            Assert.Contains("[Status] Playing", run.Ask("resume"));
            run.WaitFor("[ad-2] Resumed");
            run.WaitFor("[ad-2] Finished");
        }

        [Fact]
        public void SkipsAfterTheSkipDelayAndStops()
        {
            using var run = new ExampleRun();
            run.WaitForServer("/events/ad-1/acknowledged ");
            run.Send("play rewarded-board");
            run.WaitFor("[ad-2] Started");
            // A skip on the non-skippable unit is refused and the ad keeps playing.
            var refused = run.Ask("skip");
            Assert.Contains(refused, line => line.Contains("Can't skip a non skippable ad."));
            Assert.Contains("[Status] Playing", refused);
            run.Send("stop");
            Assert.Equal("[Callback] OnAdPlaybackStatusChanged rewarded-board [ad-2] Stopped", run.WaitFor("] Stopped"));

            run.Send("play skippable-rect");
            run.WaitFor("[ad-3] Started");
            // No skip button shows at the start; it appears after a 2.5 second wait.
            Assert.DoesNotContain(run.Ask("show"), line => line.Contains("RectSkipButton"));
            run.Send("wait 2.5");
            Assert.Contains(run.Ask("show"), line => line.Contains("RectSkipButton button"));
            run.Send("skip");
            run.WaitFor("[ad-3] Skipped");
            run.WaitForServer("/events/ad-2/stop ");
            run.WaitForServer("/events/ad-3/skip ");
            // Stop and skip were each sent exactly once, for ad-2 and ad-3 respectively.
            Assert.Equal(1, run.CountServer("/stop "));
            Assert.Equal(1, run.CountServer("/skip "));
        }

        [Fact]
        public void ReportsTheStatusAndFailsUnitsTheBackendCannotFill()
        {
            using var run = new ExampleRun();
            run.WaitFor("OnInitialized");
            // The play command answers with the status, which stays Idle when no ad can be filled.
            Assert.Contains("[Status] Idle", run.Ask("play nofill"));
            Assert.Equal("[Callback] OnAdFailed nofill RequestFailed", run.WaitFor("OnAdFailed"));
            run.Send("play unknown-unit");
            Assert.Equal("[Callback] OnAdFailed unknown-unit RequestFailed", run.WaitFor("OnAdFailed", 2));
            // No fill comes back as 204 and the unknown unit as 460, yet both report
            // RequestFailed.
            Assert.Contains("status=204", run.WaitForServer("\"id\":\"nofill\""));
            Assert.Contains("status=460", run.WaitForServer("\"id\":\"unknown-unit\""));
            Assert.Contains("[Status] Idle", run.Ask("status"));
        }

        [Fact]
        public void TellsAvailabilityAndEcpmFromTheSessionAndThePlayingAd()
        {
            using var run = new ExampleRun();
            run.WaitForServer("POST /v2/sessions");
            run.WaitForServer("/acknowledged");
            var answers = run.Ask("available skippable-rect").Concat(run.Ask("available nofill"))
                .Concat(run.Ask("ecpm skippable-rect")).Concat(run.Ask("ecpm nofill")).ToArray();
            Assert.Contains("[Available] skippable-rect True", answers);
            Assert.Contains("[Available] nofill False", answers);
            // Availability and eCPM are read from the session before any play: 2.5 USD for the
            // filled unit and 0 for nofill.
            Assert.Contains("[Ecpm] skippable-rect 2.5 USD", answers);
            Assert.Contains("[Ecpm] nofill 0 USD", answers);
            run.Send("play skippable-rect");
            run.WaitFor("Started");
            // While skippable-rect plays, the eCPM asked for nofill reports 2.5 USD.
            Assert.Contains("[Ecpm] nofill 2.5 USD", run.Ask("ecpm nofill"));
        }

        [Fact]
        public void SendsTheCustomUserAndAttributesWithinTheirLimits()
        {
            using var run = new ExampleRun();
            run.WaitFor("OnInitialized");
            // Nine attributes are set: six with valid names, one 51-character key, one
            // 101-character value and one with no value.
            run.Send("user email player@example.com", "attr level 12.5", "attr vip true", "attr name Green Frog",
                "attr a1 x", "attr a2 y", "attr a3 z", "attr " + new string('k', 51) + " x", "attr b1 " + new string('v', 101),
                "attr empty", "play nofill");
            run.WaitFor("OnAdFailed", 1);
            run.Send("rmattr vip", "play nofill");
            run.WaitFor("OnAdFailed", 2);
            run.Send("rmattrs", "user email", "play nofill");
            run.WaitFor("OnAdFailed", 3);
            // Only five attributes are sent, so a3, the long key, the long value and the empty one
            // are dropped. "true" is sent as "True".
            Assert.Contains("\"developer_data\":{\"custom_user\":{\"type\":\"email\",\"id\":\"player@example.com\"},\"attributes\":[\"level:12.5\",\"vip:True\",\"name:Green Frog\",\"a1:x\",\"a2:y\"]}",
                run.WaitForServer("\"id\":\"nofill\"", 1));
            // Removing vip leaves four, and a3, dropped earlier, is not added back.
            Assert.Contains("\"attributes\":[\"level:12.5\",\"name:Green Frog\",\"a1:x\",\"a2:y\"]", run.WaitForServer("\"id\":\"nofill\"", 2));
            // With the attributes cleared and the user removed, developer_data is left out
            // entirely.
            Assert.DoesNotContain("developer_data", run.WaitForServer("\"id\":\"nofill\"", 3));
        }

        [Fact]
        public void AppliesThePrivacyAndTargetingFlagsToTheNextRequest()
        {
            // The engine stand-in's device position.
            using var run = new ExampleRun(new[] { "--manual-init" }, location: "52.5,13.4");
            // The flags are set before init so that the session request already carries them.
            run.Send("set OnlySendContextualSignals on", "set ForceTestAds on", "set SendConsentStrings off", "init");
            var session = run.WaitForServer("POST /v2/sessions");
            Assert.Contains("\"send_consent_strings\":false,\"tracking_preference\":\"ONLY_CONTEXTUAL_SIGNALS\"", session);
            // In contextual-only mode neither the session nor the ad request includes a device id.
            Assert.DoesNotContain("\"device\":{\"id\"", session);
            run.Send("play nofill");
            var contextual = run.WaitForServer("\"id\":\"nofill\"");
            Assert.Contains("\"test\":true", contextual);
            Assert.DoesNotContain("\"device\":{\"id\"", contextual);
            Assert.DoesNotContain("gdpr_applies", contextual);
            Assert.DoesNotContain("\"location\"", contextual);

            run.Send("set UseLocation on", "set DoNotSendAnyDeviceIdsForNonConsentedUsers on", "set SendConsentStrings on",
                "set ForceTestAds off", "play nofill");
            var located = run.WaitForServer("\"id\":\"nofill\"", 2);
            // Turning location on sends the run's given position as lat and long.
            Assert.Contains("\"location\":{\"lat\":52.5,\"long\":13.4}", located);
            Assert.DoesNotContain("\"device\":{\"id\"", located);
            // Consent strings on adds gdpr_applies, and device ids stay absent for the
            // non-consented user.
            Assert.Contains("\"test\":false", located);
            Assert.Contains("gdpr_applies", located);

            run.Send("set SendIdfvOrAndroidIdAsAFallback on", "play nofill");
            // With the fallback on, a device id of 40 uppercase hex characters is sent.
            Assert.Matches("\"device\":{\"id\":\"[0-9A-F]{40}\"", run.WaitForServer("\"id\":\"nofill\"", 3));

            // With location off again, the cache's refill after a played ad sends none either.
            const string cacheRequest = "\"cached\":true,\"ad_unit\":{\"id\":\"cached-rect\"";
            run.WaitForServer(cacheRequest);
            run.Send("set UseLocation off", "wait 1", "play cached-rect");
            run.WaitFor("cached-rect [ad-", seconds: 15);
            // The count of cache requests already seen plus one waits for the refill that comes
            // after the played ad.
            var refill = run.WaitForServer(cacheRequest, run.CountServer(cacheRequest) + 1);
            Assert.DoesNotContain("\"location\"", refill);
        }

        [Fact]
        public void CachesUnitsAfterTheSessionAndPlaysFromTheCache()
        {
            using var run = new ExampleRun();
            // The first request after the session is the cached one for cached-rect.
            Assert.Contains("\"cached\":true,\"ad_unit\":{\"id\":\"cached-rect\"", run.WaitForServer("POST /v2/aaf/requests"));
            run.WaitForServer("/events/ad-1/acknowledged ");
            Assert.Contains("[Available] cached-rect True", run.Ask("available cached-rect"));
            Assert.Contains("[Ecpm] cached-rect 1 USD", run.Ask("ecpm cached-rect"));
            run.Send("play cached-rect");
            // The cached ad is ad-1, the one acknowledged before play.
            Assert.Contains("[ad-1] Started", run.WaitFor("OnAdPlaybackStatusChanged cached-rect"));
            run.WaitForServer("/events/ad-1/attempt_start ");
            // The slot is refilled after the cycle; the played ad never came from a live request.
            run.WaitForServer("/acknowledged", 2);
            // No live request for cached-rect was ever logged.
            Assert.Equal(0, run.CountServer("\"cached\":false,\"ad_unit\":{\"id\":\"cached-rect\""));
        }

        [Fact]
        public void SendsFrequencyCountersAndFailsACappedUnit()
        {
            using var run = new ExampleRun();
            run.WaitForServer("/events/ad-1/acknowledged ");
            run.Send("play capped");
            run.WaitFor("[ad-2] Started");
            run.Send("stop");
            run.WaitFor("[ad-2] Stopped");
            run.Send("play capped");
            Assert.Equal("[Callback] OnAdFailed capped RequestFailed", run.WaitFor("OnAdFailed"));
            // The first request carries a unit counter of 0.
            Assert.Contains("\"ad_unit\":{\"id\":\"capped\",\"frequency_cap\":{\"counter\":0}}", run.WaitForServer("\"id\":\"capped\"", 1));
            var capped = run.WaitForServer("\"id\":\"capped\"", 2);
            Assert.Contains("status=429", capped);
            // After one played ad, the second request carries counter 1 for both the session and
            // the unit, and the backend answers 429.
            Assert.Contains("\"session\":{\"id\":\"sess-1\",\"frequency_cap\":{\"counter\":1}}", capped);
            Assert.Contains("\"ad_unit\":{\"id\":\"capped\",\"frequency_cap\":{\"counter\":1}}", capped);
        }

        [Fact]
        public void SendsEachTrackingEventOnceAndInOrder()
        {
            using var run = new ExampleRun();
            run.WaitForServer("/events/ad-1/acknowledged ");
            run.Send("play skippable-rect");
            run.WaitForServer("/events/ad-2/start ");
            run.Send("pause");
            run.WaitForServer("/events/ad-2/pause ");
            run.Send("resume");
            run.WaitFor("[ad-2] Finished");
            run.WaitForServer("/events/ad-2/complete ");
            var sent = run.Server.Lines.Where(line => line.StartsWith("GET /events/ad-2/"))
                .Select(line => line.Split(' ')[1].Split('/')[3]).ToList();
            var playback = new[] { "first_quartile", "midpoint", "third_quartile", "complete" };
            foreach (var trackingEvent in playback.Concat(new[] { "impression", "start", "pause", "resume" }))
            {
                // Each event appears exactly once for ad-2.
                Assert.Single(sent, trackingEvent);
            }
            // The quartiles and complete must come in playback order.
            Assert.Equal(playback, sent.Where(playback.Contains));
            Assert.True(sent.IndexOf("start") < sent.IndexOf("first_quartile") && sent.IndexOf("impression") < sent.IndexOf("first_quartile"));
            // Resume must come straight after pause, with no event in between.
            Assert.Equal(sent.IndexOf("pause") + 1, sent.IndexOf("resume"));
        }
    }
}
