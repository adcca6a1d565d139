/*
 * Produces a salted SHA-1 hash of the device's unique identifier, or null when the privacy
 * settings given at construction forbid sending a device id.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Calrora.Internal.Interfaces;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    public class DeviceIdUtility : IDeviceIdUtility
    {
        private const string Salt = "amid";

        private readonly bool onlySendContextualSignals;
        private readonly bool doNotSendAnyDeviceIdsForNonConsentedUsers;
        private readonly bool userHasConsentedToTracking;

        public DeviceIdUtility(bool onlySendContextualSignals, bool doNotSendAnyDeviceIdsForNonConsentedUsers, bool userHasConsentedToTracking)
        {
            this.onlySendContextualSignals = onlySendContextualSignals;
            this.doNotSendAnyDeviceIdsForNonConsentedUsers = doNotSendAnyDeviceIdsForNonConsentedUsers;
            this.userHasConsentedToTracking = userHasConsentedToTracking;
        }

        public string GetDeviceId()
        {
            // Null when only contextual signals may be sent, or when ids are withheld from
            // non-consented users and the user has not consented. With the constructor flags
            // false, true, false the result is null; with false, true, true it is the hash.
            return !onlySendContextualSignals && (!doNotSendAnyDeviceIdsForNonConsentedUsers || userHasConsentedToTracking)
                ? CreateHashedDeviceId()
                : null;
        }

        private static string CreateHashedDeviceId()
        {
            using var sha1 = new SHA1Managed();
            var bytes = Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier + Salt);
            var hash = sha1.ComputeHash(bytes);
            // SHA-1 gives 20 bytes, which BitConverter writes as uppercase hex pairs, so removing
            // the dashes leaves 40 characters.
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }
}
