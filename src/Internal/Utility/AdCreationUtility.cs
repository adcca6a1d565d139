/*
 * Turns an ad response entry into a playable audio ad by downloading its audio clip and companion
 * banner through the request controller, then wrapping them with the ad unit's format and id. Any
 * failure yields null instead of an exception.
 */
using System;
using System.Threading.Tasks;
using Calrora.Internal.Dtos;
using Calrora.Internal.Interfaces;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    internal class AdCreationUtility : IAdCreationUtility
    {
        private IRequestController requestController;

        internal AdCreationUtility(IRequestController requestController)
        {
            this.requestController = requestController;
        }

        public async Task<IInternalAudioAd> GetInternalAudioAd(AdUnitDto adUnitDto, AdDto adDto, bool cached)
        {
            try
            {
                // The audio is fetched first, and when it comes back null the banner request is
                // skipped entirely.
                var audioClip = await requestController.GetAudioClip(adDto.creative.url, adDto.creative.mime_type, !cached);

                if (audioClip == null)
                {
                    return null;
                }

                // The inverse of cached is passed here as well, matching the audio clip download.
                var companionBanner = await requestController.GetBanner(adDto.creative.companion_banner.mime_type,
                    adDto.creative.companion_banner,
                    adUnitDto.BannerSize, !cached);
                
                return new AudioAd(adDto, adUnitDto.AdFormat, audioClip, companionBanner, adUnitDto.id, cached);
            }
            catch (Exception e)
            {
                AMDebug.LogDebug("Failure while preparing InternalAudioAd object: " + e.Message);
                // Exceptions such as a missing creative or banner section on the DTO end up here
                // and also return null.
                return null;
            }
        }
    }
}
