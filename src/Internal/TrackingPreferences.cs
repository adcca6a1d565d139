namespace Calrora.Internal
{
    /// <summary>
    /// The member names are sent as they are in sdk.settings.tracking_preference.
    /// </summary>
    public enum TrackingPreferences
    {
        ADVERTISING_ID,
        ADVERTISING_ID_WITH_FALLBACK,
        ONLY_ADVERTISING_ID,
        ONLY_CONTEXTUAL_SIGNALS,
        NO_ADVERTISING_ID
    }
}
