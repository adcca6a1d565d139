/*
 * Picks one TrackingPreferences value from four flags, testing rules in order so the first match
 * wins.
 */
namespace Calrora.Internal.Utility
{
    public class TrackingPreferencesUtility  
    {
            public TrackingPreferences GetTrackingPreferences(bool onlySendContextualSignals,            bool sendAdvertisingId, bool sendIdfvOrAndroidIdAsAFallback, bool doNotSendAnyDeviceIdsForNonConsentedUsers)
            {
                if (sendAdvertisingId && !sendIdfvOrAndroidIdAsAFallback && !doNotSendAnyDeviceIdsForNonConsentedUsers && !onlySendContextualSignals)
                {
                    return TrackingPreferences.ADVERTISING_ID;
                }

                // With all four flags true, the first rule fails because it needs the other three
                // false, and the result comes from here.
                if (sendAdvertisingId && sendIdfvOrAndroidIdAsAFallback)
                {
                    return TrackingPreferences.ADVERTISING_ID_WITH_FALLBACK;
                }

                if (sendAdvertisingId && doNotSendAnyDeviceIdsForNonConsentedUsers)
                {
                    return TrackingPreferences.ONLY_ADVERTISING_ID;
                }

                // Reached when no earlier rule matched; without sendAdvertisingId, only
                // onlySendContextualSignals decides the result.
                return onlySendContextualSignals ? TrackingPreferences.ONLY_CONTEXTUAL_SIGNALS : TrackingPreferences.NO_ADVERTISING_ID;
            }
    }
}
