using System.Collections.Generic;
using Calrora.Internal;
using Calrora.Internal.Utility;
using UnityEngine;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The privacy rules every session and ad request rests on: the settings that keep each other
    /// consistent, the tracking preference sent, and where consent signals are read from.
    /// </summary>
    [Collection("Engine")]
    public class PrivacyRuleTests
    {
        [Fact]
        public void PrivacySettersKeepTheRelatedFlagsConsistent()
        {
            var settings = new CalroraSettings { UseLocation = true, SendIdfvOrAndroidIdAsAFallback = true };

            // Contextual-only mode clears location and every device-id option, and turning it off
            // restores none of them.
            settings.OnlySendContextualSignals = true;
            Assert.False(settings.UseLocation || settings.SendAdvertisingId || settings.SendIdfvOrAndroidIdAsAFallback);
            settings.OnlySendContextualSignals = false;
            Assert.False(settings.SendAdvertisingId);

            // Either device-id option turns the advertising id on, leaves contextual-only mode and
            // clears the other option.
            settings.OnlySendContextualSignals = true;
            settings.DoNotSendAnyDeviceIdsForNonConsentedUsers = true;
            Assert.True(settings.SendAdvertisingId);
            Assert.False(settings.OnlySendContextualSignals);
            settings.SendIdfvOrAndroidIdAsAFallback = true;
            Assert.False(settings.DoNotSendAnyDeviceIdsForNonConsentedUsers);
            settings.DoNotSendAnyDeviceIdsForNonConsentedUsers = true;
            Assert.False(settings.SendIdfvOrAndroidIdAsAFallback);

            // Turning the advertising id off clears both options; turning it or location on
            // leaves contextual-only mode.
            settings.SendAdvertisingId = false;
            Assert.False(settings.SendIdfvOrAndroidIdAsAFallback || settings.DoNotSendAnyDeviceIdsForNonConsentedUsers);
            settings.OnlySendContextualSignals = true;
            settings.SendAdvertisingId = true;
            Assert.False(settings.OnlySendContextualSignals);
            settings.OnlySendContextualSignals = true;
            settings.UseLocation = true;
            Assert.False(settings.OnlySendContextualSignals);
        }

        [Fact]
        public void TrackingPreferenceIsTheFirstRuleThatMatches()
        {
            TrackingPreferences Preference(bool contextualOnly, bool advertisingId, bool fallback, bool noIdsWithoutConsent) =>
                new TrackingPreferencesUtility().GetTrackingPreferences(contextualOnly, advertisingId, fallback, noIdsWithoutConsent);

            Assert.Equal(TrackingPreferences.ADVERTISING_ID, Preference(false, true, false, false));
            Assert.Equal(TrackingPreferences.ADVERTISING_ID_WITH_FALLBACK, Preference(false, true, true, true));
            Assert.Equal(TrackingPreferences.ONLY_ADVERTISING_ID, Preference(false, true, false, true));
            Assert.Equal(TrackingPreferences.ONLY_CONTEXTUAL_SIGNALS, Preference(true, true, false, false));
            Assert.Equal(TrackingPreferences.ONLY_CONTEXTUAL_SIGNALS, Preference(true, false, true, true));
            Assert.Equal(TrackingPreferences.NO_ADVERTISING_ID, Preference(false, false, true, true));
        }

        [Fact]
        public void ConsentSignalsComeFromPlayerPrefsBeforeTheDevice()
        {
            RuleTests.FreshEngine();
            var prefs = new PlayerPrefsUtility(new SemanticVersionManager());
            var device = new Dictionary<string, object>
            {
                [RegulatorySignalKeys.TC_STRING_KEY] = "tc-device",
                [RegulatorySignalKeys.GPP_STRING_KEY] = "gpp-device",
                [RegulatorySignalKeys.GDPR_APPLIES_KEY] = 1,
                [RegulatorySignalKeys.COPPA_APPLIES_KEY] = 1
            };
            var osPlugin = Fake.Of<IOsPlugin>(out var fake);
            fake.On(nameof(IOsPlugin.ReadSharedPreferenceStringValue), key => device.GetValueOrDefault((string)key[0]));
            fake.On(nameof(IOsPlugin.ReadSharedPreferenceIntValue), key => device.GetValueOrDefault((string)key[0]));
            PlayerPrefs.SetString(RegulatorySignalKeys.TC_STRING_KEY, "tc-prefs");
            var unknownAudience = new RegulatoryService(prefs, osPlugin);

            Assert.Equal("tc-prefs", unknownAudience.GetTcString());
            Assert.Equal("gpp-device", unknownAudience.GetGppString());
            Assert.Null(unknownAudience.GetUsPrivacyString());

            // GDPR: a stored number wins over the device's; numbers other than 0 and 1 are unknown.
            Assert.True(unknownAudience.GetGdprApplies());
            PlayerPrefs.SetInt(RegulatorySignalKeys.GDPR_APPLIES_KEY, 0);
            Assert.False(unknownAudience.GetGdprApplies());
            PlayerPrefs.SetInt(RegulatorySignalKeys.GDPR_APPLIES_KEY, 2);
            Assert.Null(unknownAudience.GetGdprApplies());

            // COPPA is read from PlayerPrefs alone, and a game aimed at children always has it.
            Assert.Null(unknownAudience.GetCoppaApplies());
            Assert.False(new RegulatoryService(prefs, osPlugin, false).GetCoppaApplies());
            Assert.True(new RegulatoryService(prefs, osPlugin, true).GetCoppaApplies());
            PlayerPrefs.SetInt(RegulatorySignalKeys.COPPA_APPLIES_KEY, 0);
            Assert.False(unknownAudience.GetCoppaApplies());
            PlayerPrefs.SetInt(RegulatorySignalKeys.COPPA_APPLIES_KEY, 1);
            Assert.True(new RegulatoryService(prefs, osPlugin, false).GetCoppaApplies());
        }
    }
}
