/*
 * Resolves the advertising identifier sent with requests and records it, with the consent flag, in
 * static properties shared by all callers. The coroutine returns early in the Editor or when
 * settings rule out sending an id; otherwise it asks the OS plugin for the id and waits for its
 * callback. A granted id is tagged with the platform's consented type, and without consent the
 * Unity device identifier is sent under the non-consented type if the fallback is enabled.
 */
using System.Collections;
using Calrora.Internal.Dtos;
using Calrora.Internal.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace Calrora.Internal.Utility
{
    public static class AdvertisingIdUtility
    {
        // Android IDs
        private static readonly string AdvertisingIdAndroidConsent = "gaid";
        private static readonly string AdvertisingIdAndroidNoConsent = "android_id_md5";

        // iOS IDs
        private static readonly string AdvertisingIdIosConsent = "idfa";
        private static readonly string AdvertisingIdIosNoConsent = "idfv";
        
        private static readonly string AdvertisingIdUnknown = "unknown";

        private const float AdvertisingIdFetchTimeout = 1;

        public static AdvertisingId AdvertisingId { get; private set; }
        public static bool HasConsent { get; private set; }

        public static IEnumerator FetchAdvertisingId(IOsPlugin osPlugin, MonoBehaviour coroutineExecutor, bool sendAdvertisingId,
            bool onlySendContextualSignals, bool sendIdfvOrAndroidIdAsAFallback, bool coppaApplies,
            ICoroutineUtility coroutineUtility, IApplicationUtility applicationUtility)
        {
            // Any one of these conditions clears both properties, so no id is sent.
            if (applicationUtility.IsEditor || !sendAdvertisingId || onlySendContextualSignals || coppaApplies)
            {
                HasConsent = false;
                AdvertisingId = null;
                yield break;
            }

            var advertisingIdFetchCompleted = false;
            string advertisingId = null;
            // The callback may arrive on a later frame, and the flag it sets is what the WaitUntil
            // below polls each frame.
            osPlugin.FetchAdvertisingIdAsync((success,value) =>
            {
                advertisingIdFetchCompleted = true;
                HasConsent = success;
                advertisingId = success ? value : null;
            }, coroutineExecutor, AdvertisingIdFetchTimeout, coroutineUtility);
            
            yield return new WaitUntil(() => advertisingIdFetchCompleted);

            if (HasConsent)
            {
                AdvertisingId = new AdvertisingId(advertisingId, GetAdvertisingIdType(true, applicationUtility));
                yield break;
            }

            // Example: on iOS without consent and with the fallback on, the type is idfv and the
            // value is SystemInfo.deviceUniqueIdentifier.
            if (sendIdfvOrAndroidIdAsAFallback)
            {
                AdvertisingId = new AdvertisingId(SystemInfo.deviceUniqueIdentifier,
                    GetAdvertisingIdType(false, applicationUtility));
                yield break;
            }

            AdvertisingId = null;
        }

        private static string GetAdvertisingIdType(bool hasConsent, IApplicationUtility applicationUtility)
        {
            switch (applicationUtility.Platform)
            {
                case RuntimePlatform.Android:
                    return hasConsent ? AdvertisingIdAndroidConsent : AdvertisingIdAndroidNoConsent;
                case RuntimePlatform.IPhonePlayer:
                    return hasConsent ? AdvertisingIdIosConsent : AdvertisingIdIosNoConsent;
                // Any platform other than Android and iOS, such as the Editor or desktop, gets the
                // unknown type whatever the consent.
                default:
                    return AdvertisingIdUnknown;
            }
        }
    }
}
