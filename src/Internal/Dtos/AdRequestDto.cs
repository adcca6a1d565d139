/*
 * Assembles the complete body of an ad request in its constructor, gathering app, SDK, device,
 * impression and session data from the injected services and flags. The regulatory and developer
 * sections are each built inside their own try block. A failure in either one is logged through
 * AMDebug and leaves that field null, while every other section is still filled, so the request
 * can still be serialized.
 */
using System;
using System.Collections.Generic;
using Calrora.Internal;
using Calrora.Internal.Interfaces;
using Calrora.Internal.Utility;
using JetBrains.Annotations;
using Plugins.CalroRa.Scripts.Game.Internal.Objects.Dtos.AdRequest;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class AdRequestDto
    {
        public AdRequestSessionDto session;
        public AppDto app;
        public DeviceDto device;
        public Dtos.AdRequest.ImpressionDto impression;
        public SdkAdRequestDataDto sdk;
        public RegulatoryDataDto regs;
        public DeveloperDto developer_data;

        public AdRequestDto(
            IOsPlugin osPlugin,
            ILocationService locationService,
            IDeveloperUtility developerUtility,
            IDeviceIdUtility deviceIdUtility,
            bool forceTestAds,
            bool sendConsentStrings,
            Dictionary<string, string> customAttributes,
            TrackingPreferences trackingPreferences,
            ISessionRepository sessionRepository,
            IScreenUtility screenUtility,
            bool isAdCached,
            string adUnitId,
            int adUnitIntervalAdCount,
            int sessionIntervalAdCount,
            bool sessionBackgroundMode,
            bool allowMarkup,
            Moment moment = null,
            int? tapCount = null,
            IRegulatoryService regulatoryService = null
        )
        {
            app = new AppDto();
            sdk = new SdkAdRequestDataDto();
            device = new DeviceDto(
                osPlugin, locationService, deviceIdUtility, screenUtility);
            // The impression section carries the test-ad flag, markup permission, cache state, ad
            // unit id and its ad count, and the optional moment and tap count. Its content rating
            // string is read from the regulatory service at this point, outside the guarded
            // regulatory block.
            impression = new Dtos.AdRequest.ImpressionDto(
                forceTestAds, regulatoryService.GetContentRatingString(), 
                allowMarkup, isAdCached, adUnitId, adUnitIntervalAdCount, moment, tapCount);
            // The session section records the session-wide ad count and whether the session is
            // running in background mode.
            session = new AdRequestSessionDto(sessionIntervalAdCount, sessionBackgroundMode);
            // Any exception raised by the regulatory service or the session repository is caught
            // here, and regs is left null.
            try
            {
                regs = new RegulatoryDataDto(regulatoryService, sendConsentStrings, sessionRepository);
            } 
            catch (Exception exception)
            {
                AMDebug.Log($"Failed to create Regulatory Data Transfer Object: {exception.Message}.");
            }

            try
            {
                var user = developerUtility.GetCustomUser();
                // An empty dictionary is treated the same as null, so both mean there are no
                // custom attributes.
                var hasCustomAttributes = customAttributes != null && customAttributes.Keys.Count > 0;
                // When there is neither a custom user nor any attribute, developer_data stays
                // null. The early return skips nothing, because this is the constructor's last
                // step.
                if (user == null && !hasCustomAttributes)
                {
                    developer_data = null;
                    return;
                }

                // Attributes are flattened into a string array by CalroraJsonUtility. For example,
                // with a user set and an empty dictionary, the result is DeveloperDto(user, an
                // empty array).
                var attributes = hasCustomAttributes ? CalroraJsonUtility.DictionaryToStringArray(customAttributes) : new string[]{};
                developer_data = new DeveloperDto(user, attributes);
            }catch (Exception exception)
            {
                // A failure here leaves developer_data null and does not touch any field that was
                // already set.
                AMDebug.Log($"Failed to create Developer Data Transfer Object: {exception.Message}.");
            }
        }
    }
}
