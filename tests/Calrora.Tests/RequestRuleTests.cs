/*
 * Runs a RequestController built from the plug-in's own parts against a local backend, and checks
 * what an ad request reports. It checks each AdRequestResult and the exception kinds recorded
 * beside it, the backup banner after a failed download, and the limits on custom attributes and
 * the custom user. Requests wires the controller to a factory that forwards to the real
 * WebRequestFactory unless Answer is set. It then folds each request into one string. Every step
 * pumps the engine through RuleTests.RunUntil until a callback fires, so requests within a test
 * run strictly one after another. The "Engine" collection keeps these tests from running in
 * parallel with others sharing PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdServer;
using Calrora.Internal;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;
using UnityEngine;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The ad request's rules: what each answer of the backend reports, and the custom attributes
    /// and custom user that go out with it.
    /// </summary>
    [Collection("Engine")]
    public class RequestRuleTests
    {
        [Fact]
        public void EachAnswerOfAnAdRequestReportsWhatItMeans()
        {
            using var backend = new Backend();
            var ads = new Requests();
            using var log = new LogLines();

            // A sequence unit reports once overall and once per ad in its cycle: one Finished
            // here, and two in PerAd.
            Assert.Equal("Finished", ads.Request("sequence-rect"));
            Assert.Equal(new[] { AdRequestResult.Finished, AdRequestResult.Finished }, ads.PerAd);
            // A unit with no fill answers NoAdAvailable, while an ad unit id the backend does not
            // know is a plain Failed.
            Assert.Equal("NoAdAvailable", ads.Request("nofill"));
            Assert.Equal("Failed", ads.Request("no-such-unit"));
            // One recorded impression is enough to reach the cap for "capped", so the next request
            // for it answers FrequencyCapReached.
            ads.FrequencyCap.UpdateImpressions("capped");
            Assert.Equal("FrequencyCapReached", ads.Request("capped"));

            // The precache path answers through its callback alone.
            Assert.Equal(AdRequestResult.FrequencyCapReached, ads.Precache("capped"));
            // On this path no fill reports Failed rather than NoAdAvailable, and
            // OnAdRequestCompleted never fires, which is why Results stays empty.
            Assert.Equal(AdRequestResult.Failed, ads.Precache("nofill"));
            Assert.Empty(ads.Results);

            // Settings is the same object the controller holds, so a wrong key takes effect on the
            // next request without rebuilding anything. The key is restored afterwards so later
            // requests in this test authenticate.
            ads.Settings.ApiKey = "wrong-key";
            Assert.Equal("Failed", ads.Request("skippable-rect"));
            Assert.Contains(log.All, line => line.StartsWith("[Error]") && line.Contains("authentication error"));
            ads.Settings.ApiKey = AdServerHost.DefaultApiKey;

            // An empty answer cannot be decoded, and a refused body is reported as such.
            PlayerPrefs.SetString("Calrora_NonTrackingServerUrl", backend.Url + "/v2/errors");
            Assert.Equal("Failed AdRequestJsonDecodeException", ads.Request("skippable-rect"));
            // From here on the factory hands back a request that reports InvalidBody without
            // sending anything. The result stays Failed, but a different exception kind is
            // recorded. Answer is never reset, so it holds for any later request made through this
            // Requests.
            ads.Answer = RequestResult.InvalidBody;
            Assert.Equal("Failed AdRequestInvalidBodyException", ads.Request("skippable-rect"));
        }

        [Fact]
        public void ABannerDownloadThatFailsWithNoBodyEndsWithTheBackupBannerAndIsReported()
        {
            using var backend = new Backend();
            var ads = new Requests();

            // GetBanner gives back a task-like result that completes only as engine coroutines
            // run, hence the pumping loop below.
            var banner = ads.Controller.GetBanner("image/png", new AdCompanionBannerDto { url = backend.Url + "/media/banner/1x1.png" },
                BannerSize.MediumRectangle, true);
            RuleTests.RunUntil(() => banner.IsCompleted);
            Assert.True(banner.Result.BackupBanner);
            // The fallback to the backup banner is still reported: exactly one exception reaches
            // the handler, and it is a BannerFailedDownloadException.
            Assert.IsType<BannerFailedDownloadException>(Assert.Single(ads.Recorded));
        }

        [Fact]
        public void CustomAttributesKeepTheirLimitsAndCanBeRemoved()
        {
            using var backend = new Backend();
            var ads = new Requests();
            // A 50-character key and a 100-character value are the longest this test expects to be
            // accepted. The first two additions below each go one character over and leave no
            // trace in the sent attributes.
            var key = new string('k', 50);
            var value = new string('v', 100);

            // Issues a request and reads back the attributes it carried. It counts the POST lines
            // to the ad request endpoint before sending, then waits for a new one and cuts the
            // "attributes" array out of it. The count separates the new line from earlier ones. It
            // returns null when the body has no attributes field.
            string Attributes()
            {
                var sent = backend.Server.Lines.Count(line => line.StartsWith("POST /v2/aaf/requests"));
                ads.Request("skippable-rect");
                RuleTests.RunUntil(() => backend.Server.Lines.Count(line => line.StartsWith("POST /v2/aaf/requests")) > sent);
                var body = backend.Server.Lines.Last(line => line.StartsWith("POST /v2/aaf/requests"));
                var start = body.IndexOf("\"attributes\":", StringComparison.Ordinal);
                // Takes the text from the field name through the first closing bracket after it,
                // for example "attributes":["k1:again"].
                return start < 0 ? null : body.Substring(start, body.IndexOf(']', start) - start + 1);
            }

            ads.Controller.TryCustomAttributeAddition(key + "k", "v");
            ads.Controller.TryCustomAttributeAddition("k0", value + "v");
            ads.Controller.TryCustomAttributeAddition(key, value);
            // With the long pair, k1 to k4 fill five slots, so k5 is refused and never appears,
            // not even after k2 is removed.
            foreach (var name in new[] { "k1", "k2", "k3", "k4", "k5" })
            {
                ads.Controller.TryCustomAttributeAddition(name, "v");
            }

            // Adding an existing key replaces its value in place, keeping its position and taking
            // no new slot.
            ads.Controller.TryCustomAttributeAddition("k1", "new");
            ads.Controller.TryCustomAttributeRemoval("k2");
            Assert.Equal($"\"attributes\":[\"{key}:{value}\",\"k1:new\",\"k3:v\",\"k4:v\"]", Attributes());

            // Once every attribute is removed, the request omits the field entirely rather than
            // sending an empty array.
            ads.Controller.TryAllCustomAttributesRemoval();
            Assert.Null(Attributes());
            ads.Controller.TryCustomAttributeAddition("k1", "again");
            Assert.Equal("\"attributes\":[\"k1:again\"]", Attributes());
        }

        [Fact]
        public void CustomUserIsKeptWithinItsLimitAndClearedByAnEmptyValue()
        {
            // A fresh engine has no saved custom user, as the first assertion confirms.
            RuleTests.FreshEngine();
            var prefs = new PlayerPrefsUtility(new SemanticVersionManager());
            var developer = new DeveloperUtility(prefs);
            Assert.Null(developer.GetCustomUser());

            var longest = new string('i', DeveloperUtility.CustomUserCharacterLimit);
            developer.SetCustomUser("player", longest);
            // An id one character over the limit is refused outright, and the previous id is kept
            // rather than truncated.
            developer.SetCustomUser("player", longest + "i");
            Assert.Equal(longest, developer.GetCustomUser().id);
            // A new DeveloperUtility on the same prefs still reads the user back, so it is saved
            // in PlayerPrefs and not only held in memory.
            Assert.Equal("player", new DeveloperUtility(prefs).GetCustomUser().type);

            // An empty id clears the user both in memory and in what is saved.
            developer.SetCustomUser("player", "");
            Assert.Null(developer.GetCustomUser());
            Assert.Null(new DeveloperUtility(prefs).GetCustomUser());
            // A saved type with no saved id still yields no custom user.
            PlayerPrefs.SetString(DeveloperUtility.CustomUserTypeKey, "player");
            Assert.Null(new DeveloperUtility(prefs).GetCustomUser());
        }

        /// <summary>
        /// A request controller made of the plug-in's own parts, against the backend stand-in. The
        /// exception handler only records, and Answer, when set, replaces the backend's answer.
        /// </summary>
        private sealed class Requests
        {
            /// <summary>
            /// Field initializers run before the constructor, so the engine is already fresh before
            /// the prefs and repository below are built.
            /// </summary>
            public readonly MonoBehaviour Host = RuleTests.FreshEngine();
            public readonly CalroraSettings Settings = new CalroraSettings { ApiKey = AdServerHost.DefaultApiKey };
            /// <summary>
            /// Filled by the recording exception handler; Request clears it each time, so it holds
            /// only the current request's exceptions.
            /// </summary>
            public readonly List<Exception> Recorded = new List<Exception>();
            public readonly List<AdRequestResult> Results = new List<AdRequestResult>();
            public readonly List<AdRequestResult> PerAd = new List<AdRequestResult>();
            public readonly FrequencyCapHandler FrequencyCap;
            public readonly RequestController Controller;
            /// <summary>
            /// When null, ad requests reach the backend; when set, every ad request answers with
            /// this value without sending.
            /// </summary>
            public RequestResult? Answer;
            private readonly CoroutineUtility coroutines;
            private readonly EditorOsPlugin osPlugin = new EditorOsPlugin();

            public Requests()
            {
                var prefs = new PlayerPrefsUtility(new SemanticVersionManager());
                var repository = new SessionRepository(prefs);
                var handler = RuleTests.Recorder(Recorded);
                coroutines = new CoroutineUtility(handler);
                var factory = new WebRequestFactory(repository);
                var answeringFactory = Fake.Of<IWebRequestFactory>(out var factoryFake);
                // The lambda runs on each call, so a change to Answer applies to the next request
                // without rebuilding the controller.
                factoryFake.On(nameof(IWebRequestFactory.CreateAdWebRequest), arguments => Answer == null
                    ? factory.CreateAdWebRequest((AdRequestDto)arguments[0], (string)arguments[1])
                    : Answered(Answer.Value));
                // Image downloads always go to the real factory, whatever Answer holds.
                factoryFake.On(nameof(IWebRequestFactory.CreateImageWebRequest), arguments => factory.CreateImageWebRequest((string)arguments[0]));
                FrequencyCap = new FrequencyCapHandler(repository, Host);
                Controller = new RequestController(answeringFactory, new ApplicationUtility(), new DeveloperUtility(prefs), Host, Settings,
                    handler, null, repository, coroutines, FrequencyCap, new ScreenUtility(), new TapCounterUtility(), prefs);
                Controller.OnAdRequestCompleted += Results.Add;
                // Records only the result of each ad in a cycle; the sequence and index are
                // ignored.
                Controller.OnAdInCycleRequestCompleted += (result, sequence, index) => PerAd.Add(result);
            }

            /// <summary>
            /// What the request reports: its result, then the kind of each exception it records.
            /// </summary>
            public string Request(string adUnitId)
            {
                // Clearing all three lists first keeps one request's results and exceptions out of
                // the next one's string.
                Results.Clear();
                Recorded.Clear();
                PerAd.Clear();
                coroutines.StartSafeCoroutine(Host, Controller.GetAdResponseWithCallbacks(osPlugin, new EngineLocationService(Settings), adUnitId));
                RuleTests.RunUntil(() => Results.Count > 0);
                // Results come first, then exception type names, e.g. "Failed
                // AdRequestJsonDecodeException".
                return string.Join(" ", Results.Select(result => result.ToString()).Concat(Recorded.Select(exception => exception.GetType().Name)));
            }

            public AdRequestResult Precache(string adUnitId)
            {
                // Nullable so that the wait can tell "no answer yet" from any real result.
                AdRequestResult? answer = null;
                // Cleared so the caller can check that the completion path adds nothing to
                // Results.
                Results.Clear();
                coroutines.StartSafeCoroutine(Host, Controller.GetAdResponseWithCompletion(osPlugin, new EngineLocationService(Settings), adUnitId,
                    (sequence, result) => answer = result));
                RuleTests.RunUntil(() => answer != null);
                return answer.Value;
            }

            private static IAdWebRequest Answered(RequestResult result)
            {
                var request = Fake.Of<IAdWebRequest>(out var fake);
                // Send yields an empty enumerator, so the coroutine waiting on it moves on at
                // once.
                fake.On(nameof(IWebRequest.Send), _ => Enumerable.Empty<object>().GetEnumerator());
                fake.On(nameof(IWebRequest.GetRequestResult), _ => result);
                return request;
            }
        }
    }
}
