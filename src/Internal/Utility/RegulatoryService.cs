/*
 * Reads privacy and consent signals kept on the device, each under a key from
 * RegulatorySignalKeys. String signals and GDPR are read from player prefs first and, only when
 * that gives null, from the OS shared preferences through osPlugin. COPPA instead combines the
 * optional constructor flag with player prefs alone. Nothing is cached, so each call reads storage
 * again.
 */
#nullable enable
using System;

namespace Calrora.Internal.Utility
{
    internal class RegulatoryService : IRegulatoryService
    {
        private readonly IPlayerPrefsUtility playerPrefsUtility;
        private readonly IOsPlugin          osPlugin;
        private readonly bool?              gameIsTargetedAtUnder13s;

        /// <summary>
        /// Both stores are required, and a null one throws at once. Leaving
        /// gameIsTargetedAtUnder13s null means the game stated no audience, which is what lets
        /// COPPA come back unknown.
        /// </summary>
        internal RegulatoryService(IPlayerPrefsUtility playerPrefsUtility, IOsPlugin osPlugin, bool? gameIsTargetedAtUnder13s = null)
        {
            this.playerPrefsUtility         = playerPrefsUtility ?? throw new ArgumentNullException("playerPrefsUtility reference is null.");
            this.osPlugin                   = osPlugin ?? throw new ArgumentNullException("osPlugin reference is null.");
            this.gameIsTargetedAtUnder13s   = gameIsTargetedAtUnder13s;
        }

        /// <summary>
        /// String version of the IAB GPP.
        /// </summary>
        /// <returns>GPP String key.</returns>
        public string? GetGppString()
        {
            // Any non-null value from player prefs wins, even an empty string; the same pattern
            // repeats in the other string getters.
            return playerPrefsUtility.ReadStringValue(RegulatorySignalKeys.GPP_STRING_KEY) ?? osPlugin.ReadSharedPreferenceStringValue(RegulatorySignalKeys.GPP_STRING_KEY);
        }

        /// <summary>
        /// Integer representation of a section ID (GppSID) of an IAB GPP string.
        /// </summary>
        /// <returns>GPP SID key.</returns>
        public string? GetGppSidString()
        {
            return playerPrefsUtility.ReadStringValue(RegulatorySignalKeys.GPP_SID_KEY) ?? osPlugin.ReadSharedPreferenceStringValue(RegulatorySignalKeys.GPP_SID_KEY);
        }

        /// <summary>
        /// String version of the IAB consent string.
        /// </summary>
        /// <returns>TC String key.</returns>
        public string? GetTcString()
        {
            return playerPrefsUtility.ReadStringValue(RegulatorySignalKeys.TC_STRING_KEY) ?? osPlugin.ReadSharedPreferenceStringValue(RegulatorySignalKeys.TC_STRING_KEY);
        }

        /// <returns>US Privacy Key.</returns>
        public string? GetUsPrivacyString()
        {
            return playerPrefsUtility.ReadStringValue(RegulatorySignalKeys.US_PRIVACY_KEY) ?? osPlugin.ReadSharedPreferenceStringValue(RegulatorySignalKeys.US_PRIVACY_KEY);
        }

        /// <returns>Coppa key.</returns>
        public bool? GetCoppaApplies()
        {
            // The flag set to true gives true; otherwise a stored 1 gives true. Otherwise the
            // result is null only when the flag is null and the stored value is missing or
            // unmapped, and false in every other case. For example, flag false with nothing stored
            // gives false, and flag null with a stored 7 gives null.
            if (this.gameIsTargetedAtUnder13s ?? false)
            {
                return true;
            }
            else
            {
                var fromPlayerPrefs = ToBool(playerPrefsUtility.ReadIntValue(RegulatorySignalKeys.COPPA_APPLIES_KEY));
                if (fromPlayerPrefs ?? false)
                {
                    return true;
                }
                else
                {
                    return this.gameIsTargetedAtUnder13s == null && fromPlayerPrefs == null ? null : false;
                }
            }
        }

        /// <returns>Gdpr key.</returns>
        public bool? GetGdprApplies()
        {
            int? fromPlayerPrefs = playerPrefsUtility.ReadIntValue(RegulatorySignalKeys.GDPR_APPLIES_KEY);
            
            // Shared prefs are read only when player prefs has no int; a stored 2 in player prefs
            // is not replaced and maps to null.
            var fromSharedPref = fromPlayerPrefs ?? osPlugin.ReadSharedPreferenceIntValue(RegulatorySignalKeys.GDPR_APPLIES_KEY);

            return ToBool(fromSharedPref);
        }

        /// <returns>Content Rating.</returns>
        public string? GetContentRatingString()
        {
            return playerPrefsUtility.ReadStringValue(RegulatorySignalKeys.CONTENT_RATING_KEY) ?? osPlugin.ReadSharedPreferenceStringValue(RegulatorySignalKeys.CONTENT_RATING_KEY);
        }

        /// <summary>
        /// Only 0 and 1 map to a bool; null and every other number give null.
        /// </summary>
        private static bool? ToBool(int? value)
        {
            return value switch {
                0 => false,
                1 => true,
                _ => null
            };
        }
    }
}
