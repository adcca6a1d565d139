namespace Calrora.Internal.Utility
{
    /// <summary>
    /// Keys of the consent signals in player prefs and the OS shared preferences.
    /// </summary>
    internal static class RegulatorySignalKeys
    {
        internal const string GPP_STRING_KEY = "IABGPP_HDR_GppString";
        internal const string GPP_SID_KEY = "IABGPP_GppSID";
        internal const string TC_STRING_KEY = "IABTCF_TCString";
        internal const string US_PRIVACY_KEY = "IABUSPrivacy_String";
        internal const string GDPR_APPLIES_KEY = "IABTCF_gdprApplies";
        internal const string COPPA_APPLIES_KEY = "CALRORA_coppaApplies";
        internal const string CONTENT_RATING_KEY = "CALRORA_contentRating";
    }
}
