/*
 * Checks where SessionRepository and PlayerPrefsUtility take each setting from: a live session
 * configuration first, then values saved in PlayerPrefs, then defaults. It also checks when saved
 * values are wiped on a version change, and how SessionController masks a refused API key in its
 * log. Each test starts from a fresh engine. A second repository or utility built on the same
 * PlayerPrefs then plays the part of a later launch. The raw key constants let a test plant saved
 * values before PlayerPrefsUtility is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrora.Internal;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;
using UnityEngine;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The session's rules: where each setting is read from, when saved settings are cleared, and
    /// what a refused session request shows.
    /// </summary>
    [Collection("Engine")]
    public class SessionRuleTests
    {
        /// <summary>
        /// Raw PlayerPrefs key names written directly so saved state exists before
        /// PlayerPrefsUtility is constructed and inspects it.
        /// </summary>
        private const string VersionKey = "Calrora_SDK_Version";
        private const string ErrorUrlKey = "Calrora_ErrorUrl";
        private const string TimeoutKey = "Calrora_RequestTimeout";

        [Fact]
        public void SettingsComeFromTheLiveSessionThenSavedValuesThenDefaults()
        {
            RuleTests.FreshEngine();
            var fresh = new SessionRepository(new PlayerPrefsUtility(new SemanticVersionManager()));
            Assert.Equal(SessionConfigurationDefaultValues.DefaultErrorUrl, fresh.GetErrorUrl());
            // With nothing saved and no session, the defaults apply: a 7 second timeout, an eCPM
            // of 0 in USD, any unit available, no cache interval, and a 1200 second cap.
            Assert.Equal(7, fresh.GetRequestTimeout());
            Assert.Equal(0f, fresh.GetEcpm("unit-a"));
            Assert.Equal("USD", fresh.GetEcpmCurrency("unit-a"));
            Assert.True(fresh.GetAdsAvailable("unit-a"));
            Assert.Null(fresh.GetCachedAdInterval());
            Assert.Equal(1200f, fresh.GetFrequencyCapSettings().durationInSeconds);

            // The assertions below show the unit conversions. Durations arrive in milliseconds, so
            // 1500 becomes 1.5 seconds. eCPM arrives in millionths, so 2500000 becomes 2.5.
            fresh.UpdateConfiguration(CalroraJsonUtility.FromJson<SessionConfigurationDto>(
                "{\"endpoints\":{\"error\":\"http://live/errors\"},\"request_timeout\":3,\"frequency_cap\":{\"duration\":1500}," +
                "\"ad_cache\":{\"retry_interval\":1500,\"max_retries\":2},\"ad_units\":[" +
                "{\"id\":\"unit-a\",\"available\":false,\"caching_enabled\":true,\"ecpm\":{\"value\":2500000,\"currency\":\"EUR\"}}," +
                "{\"id\":\"unit-b\",\"available\":true,\"ecpm\":{\"value\":1000000,\"currency\":\"USD\"}}]}"));
            Assert.Equal("http://live/errors", fresh.GetErrorUrl());
            Assert.Equal(3, fresh.GetRequestTimeout());
            Assert.Equal(1.5f, fresh.GetFrequencyCapSettings().durationInSeconds);
            Assert.Equal(2.5f, fresh.GetEcpm("unit-a"));
            Assert.Equal("EUR", fresh.GetEcpmCurrency("unit-a"));
            Assert.False(fresh.GetAdsAvailable("unit-a"));
            // A unit absent from the session is treated as available.
            Assert.True(fresh.GetAdsAvailable("unit-c"));
            Assert.Equal(1.5, fresh.GetCachedAdInterval());
            Assert.Equal(2, fresh.GetCachedAdMaxRetries());
            // Only units with caching_enabled true are listed; unit-b carries no such flag.
            Assert.Equal(new[] { "unit-a" }, fresh.GetAdUnitIdsWithCachedEnabled());

            // A session whose values fail to apply (a header twice) leaves the previous one in force.
            Assert.ThrowsAny<Exception>(() => fresh.UpdateConfiguration(CalroraJsonUtility.FromJson<SessionConfigurationDto>(
                "{\"endpoints\":{\"error\":\"http://other/errors\"},\"headers\":[{\"key\":\"a\",\"value\":\"1\"},{\"key\":\"a\",\"value\":\"2\"}]}")));
            // The failing configuration's error URL comes before its headers in the JSON, yet it
            // is not applied either.
            Assert.Equal("http://live/errors", fresh.GetErrorUrl());
            Assert.Equal(3, fresh.GetRequestTimeout());

            // A later launch reads what the session saved; the cache settings and the cached units
            // come from a live session only.
            var later = new SessionRepository(new PlayerPrefsUtility(new SemanticVersionManager()));
            Assert.Equal("http://live/errors", later.GetErrorUrl());
            Assert.Equal(3, later.GetRequestTimeout());
            Assert.Equal(2.5f, later.GetEcpm("unit-a"));
            Assert.Equal("EUR", later.GetEcpmCurrency("unit-a"));
            Assert.Null(later.GetCachedAdInterval());
            Assert.Empty(later.GetAdUnitIdsWithCachedEnabled());

            // An empty URL in a live session counts as missing.
            later.UpdateConfiguration(CalroraJsonUtility.FromJson<SessionConfigurationDto>("{\"endpoints\":{\"error\":\"\"}}"));
            Assert.Equal(SessionConfigurationDefaultValues.DefaultErrorUrl, later.GetErrorUrl());
        }

        [Fact]
        public void SavedSettingsAreClearedOnlyWhenTheMajorOrMinorVersionChanges()
        {
            RuleTests.FreshEngine();

            // Plants a saved version and saved settings, then builds a PlayerPrefsUtility, whose
            // construction decides whether to clear them. It returns the error URL, the timeout
            // and the version left stored afterwards.
            string[] Launch(string savedVersion)
            {
                if (savedVersion == null)
                {
                    PlayerPrefs.DeleteKey(VersionKey);
                }
                else
                {
                    PlayerPrefs.SetString(VersionKey, savedVersion);
                }

                PlayerPrefs.SetString(ErrorUrlKey, "http://saved/errors");
                PlayerPrefs.SetInt(TimeoutKey, 3);
                var prefs = new PlayerPrefsUtility(new SemanticVersionManager());
                return new[] { prefs.GetErrorUrl(), prefs.GetRequestTimeout()?.ToString(), PlayerPrefs.GetString(VersionKey) };
            }

            // A patch-only difference keeps the saved values and leaves the stored version
            // untouched.
            Assert.Equal(new[] { "http://saved/errors", "3", "10.2.0" }, Launch("10.2.0"));
            // A minor change clears the saved values, and the stored version is rewritten to
            // 10.2.2.
            Assert.Equal(new[] { null, null, "10.2.2" }, Launch("10.1.9"));
            Assert.Equal(new[] { null, null, "10.2.2" }, Launch("9.2.2"));
            // A missing saved version, or one like "10.2" without three parts, is treated as a
            // change.
            Assert.Equal(new[] { null, null, "10.2.2" }, Launch(null));
            Assert.Equal(new[] { null, null, "10.2.2" }, Launch("10.2"));

            var versions = new SemanticVersionManager();
            Assert.False(versions.HasMajorOrMinorVersionChanged("1.2.3", "1.2.9"));
            Assert.True(versions.HasMajorOrMinorVersionChanged("1.2.3", "1.3.0"));
            // A current version that is not semantic is compared as a plain string.
            Assert.False(versions.HasMajorOrMinorVersionChanged("1.2-beta", "1.2-beta"));
            Assert.True(versions.HasMajorOrMinorVersionChanged("1.2-beta", "1.2-rc"));
        }

        [Fact]
        public void ARefusedKeyIsLoggedMaskedAndNotReported()
        {
            RuleTests.FreshEngine();
            using var backend = new Backend();
            var prefs = new PlayerPrefsUtility(new SemanticVersionManager());
            var repository = new SessionRepository(prefs);
            var recorded = new List<Exception>();
            var handler = RuleTests.Recorder(recorded);
            using var log = new LogLines();
            // The log text just before the masked key; Masked reads from there up to the next
            // comma.
            const string Credentials = "Your current credentials are API Key: ";

            // Starts a session request with the given key and waits for a new credentials line in
            // the log, counted as in Attributes-style waits so earlier lines are skipped.
            string Masked(string apiKey)
            {
                var settings = new CalroraSettings { ApiKey = apiKey };
                var logged = log.All.Count(line => line.Contains(Credentials));
                SessionController.RequestSessionId(new WebRequestFactory(repository), new EditorOsPlugin(), new EngineLocationService(settings),
                    settings, handler, repository, new CoroutineUtility(handler), new ScreenUtility(), prefs);
                RuleTests.RunUntil(() => log.All.Count(line => line.Contains(Credentials)) > logged);
                var line = log.All.Last(text => text.Contains(Credentials));
                var start = line.IndexOf(Credentials, StringComparison.Ordinal) + Credentials.Length;
                return line.Substring(start, line.IndexOf(',', start) - start);
            }

            // Each request ends before the next, so none is refused as already in progress.
            Assert.Equal("ab****ghij", Masked("abcdefghij"));
            Assert.Equal("ab*defg", Masked("abcdefg"));
            Assert.Equal("a****f", Masked("abcdef"));
            Assert.Equal("*", Masked("a"));
            // All four session requests reached the backend and were refused with 403.
            RuleTests.RunUntil(() => backend.Server.Lines.Count(line => line.StartsWith("POST /v2/sessions") && line.Contains("key=wrong status=403")) == 4);
            // The refusal reaches neither the exception handler nor the session state.
            Assert.Empty(recorded);
            Assert.False(SessionController.SessionCreated);
        }
    }
}
