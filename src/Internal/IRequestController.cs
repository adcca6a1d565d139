/*
 * Fetches ads and their media: one coroutine requests a unit's ad sequence and reports through the
 * events, another reports through a completion callback, the Task methods load the audio clip and
 * the companion banner, and the rest add or remove custom attributes and overwrite the
 * allow-markup flag.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Calrora.Internal.Dtos;
using UnityEngine;

namespace Calrora.Internal
{
    internal interface IRequestController
    {
        event Action OnAdRequestStarted;
        event Action<AdRequestResult> OnAdRequestCompleted;
        event Action<IInternalAdSequence> OnAdCycleDataRetrieved;
        event Action<AdRequestResult, IInternalAdSequence, int> OnAdInCycleRequestCompleted;
        IEnumerator GetAdResponseWithCallbacks(IOsPlugin osPlugin, ILocationService locationService, string adUnitId, Moment moment = null);
        IEnumerator GetAdResponseWithCompletion(IOsPlugin osPlugin, ILocationService locationService, string adUnitId, Action<IInternalAdSequence, AdRequestResult> completionCallback);
        Task<AudioClip> GetAudioClip(string audioUrl, string audioMimeType, bool isRealtimeRequest);
        Task<CompanionBanner> GetBanner(string bannerMimeType, AdCompanionBannerDto adCompanionBannerDto, BannerSize bannerSize, bool isRealtimeRequest);
        void TryCustomAttributeAddition(string key, string value);
        void TryCustomAttributeRemoval(string key);
        void TryAllCustomAttributesRemoval();
        void OverwriteAllowMarkup(bool allowMarkup);
    }
}
