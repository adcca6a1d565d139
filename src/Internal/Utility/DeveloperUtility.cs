/*
 * Keeps an optional custom user, a type and id pair, in memory and persists it through the
 * PlayerPrefs utility under two keys. Reads fall back to the stored values when nothing complete
 * is cached, and writes either store a valid pair, clear both keys, or are rejected for length.
 */
using System;
using Calrora.Internal.Dtos;
using Calrora.Internal.Interfaces;

namespace Calrora.Internal.Utility
{
    public class DeveloperUtility : IDeveloperUtility
    {
        internal const string CustomUserTypeKey = "CALRORA_customUserType";
        internal const string CustomUserIdKey = "CALRORA_customUserId";
        internal const int CustomUserCharacterLimit = 500;

        private readonly IPlayerPrefsUtility playerPrefsUtility;
        
        private UserDto customUser;

        internal DeveloperUtility(IPlayerPrefsUtility playerPrefsUtility)
        {
            // A null dependency fails at construction instead of at the first read or write.
            this.playerPrefsUtility = playerPrefsUtility ??
                                      throw new ArgumentNullException("playerPrefsUtility reference is null.");
        }

        public UserDto GetCustomUser()
        {
            if (customUser != null)
            {
                // A cached user with a blank field is refreshed from storage, which can still
                // leave blanks if the stored values are empty.
                if (string.IsNullOrEmpty(customUser.type) || string.IsNullOrEmpty(customUser.id))
                {
                    customUser.type = playerPrefsUtility.ReadStringValue(CustomUserTypeKey);
                    customUser.id = playerPrefsUtility.ReadStringValue(CustomUserIdKey);
                }
            }
            else
            {
                var type = playerPrefsUtility.ReadStringValue(CustomUserTypeKey);
                var id = playerPrefsUtility.ReadStringValue(CustomUserIdKey);

                // A user is created only when both stored values are present, so one missing key
                // returns null.
                if (!string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(id))
                {
                    customUser = new UserDto(type, id);
                }    
            }

            return customUser;
        }

        public void SetCustomUser(string type, string id)
        {
            // Either blank argument clears the user and writes null to both keys.
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id))
            {
                customUser = null;
                playerPrefsUtility.WriteStringValue(CustomUserTypeKey, null);
                playerPrefsUtility.WriteStringValue(CustomUserIdKey, null);
            }
            else if (type.Length > CustomUserCharacterLimit || id.Length > CustomUserCharacterLimit)
            {
                // Rejected values change nothing, so the previous user stays both cached and
                // stored; an id of 501 characters is refused, while one of 500 is accepted.
                AMDebug.LogError($"Can't save Custom User value as it exceeds the allowed character limit of {CustomUserCharacterLimit}.");
            }
            else
            {
                customUser = new UserDto(type, id);
                playerPrefsUtility.WriteStringValue(CustomUserTypeKey, type);
                playerPrefsUtility.WriteStringValue(CustomUserIdKey, id);
            }
        }
    }
}
