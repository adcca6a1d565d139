/*
 * Delivers ad sequences for an ad unit through three events, either from the local cache or from a
 * remote request. A cached sequence with ads is replayed at once: the cycle event fires, then the
 * per-ad event for each ad with its index. Otherwise a coroutine runs the request controller's
 * remote request, whose events come back into the handlers subscribed in the constructor; these
 * load each ad and turn failures into the failure event. Without connectivity nothing is requested
 * and failure is raised immediately.
 */
using System;
using Calrora.Internal.Dtos;
using Calrora.Internal.Interfaces;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    internal class AdRetrievalService : IAdRetrievalService
    {
        public event Action<IInternalAdSequence> OnAdCycleRetrievalCompleted;
        public event Action<IInternalAudioAd, int> OnAdInCycleRequestCompleted;
        public event Action OnAdRetrievalFailed;

        private readonly IRequestController requestController;
        private readonly ICoroutineUtility coroutineUtility;
        private readonly MonoBehaviour coroutineExecutor;
        private readonly IOsPlugin osPlugin;
        private readonly ILocationService locationService;
        private readonly IAdCreationUtility adCreationUtility;
        private readonly IAdStorageService adStorageService;
        private readonly IApplicationUtility applicationUtility;

        internal AdRetrievalService(IRequestController requestController, IOsPlugin osPlugin,
            ILocationService locationService, ICoroutineUtility coroutineUtility, MonoBehaviour coroutineExecutor,
            IAdCreationUtility adCreationUtility, IAdStorageService adStorageService, IApplicationUtility applicationUtility)
        {
            this.requestController = requestController;
            this.coroutineUtility = coroutineUtility;
            this.coroutineExecutor = coroutineExecutor;
            this.osPlugin = osPlugin;
            this.locationService = locationService;
            this.adCreationUtility = adCreationUtility;
            this.adStorageService = adStorageService;
            this.applicationUtility = applicationUtility;

            // These subscriptions are the only path by which remote results reach this service's
            // events.
            this.requestController.OnAdInCycleRequestCompleted += OnAdInCycleReady;
            this.requestController.OnAdRequestCompleted += OnAdRetrievalCompleted;
            this.requestController.OnAdCycleDataRetrieved += OnAdCycleDataRetrieved;
        }

        public void GetAdSequence(string adUnitId, Moment moment)
        {
            if (applicationUtility.Connected)
            {
                var cachedAdCycle = adStorageService.GetCachedAdSequence(adUnitId);
                // A registered but still empty slot is null, and a sequence without ads is treated
                // like no cache.
                if (cachedAdCycle != null && cachedAdCycle.HasAds)
                {
                    try
                    {
                        OnAdCycleRetrievalCompleted?.Invoke(cachedAdCycle);
                        var ads = cachedAdCycle.Ads;
                        for (var adIndex = 0; adIndex < ads.Length; adIndex++)
                            OnAdInCycleRequestCompleted?.Invoke(ads[adIndex], adIndex);
                        
                        return;
                    }
                    catch (Exception)
                    {
                        // A throwing subscriber or bad cached data lands here, possibly after some
                        // events already fired, and the remote request below then runs as well.
                        AMDebug.LogDebug(
                            "Cached ad slot found with invalid ad response. Initiating remote ad request.");
                    }
                }

                // StartSafeCoroutine returns null without starting when the executor is missing or
                // inactive, in which case no event fires for this call.
                coroutineUtility.StartSafeCoroutine(coroutineExecutor,
                    requestController.GetAdResponseWithCallbacks(osPlugin, locationService, adUnitId, moment));
            }
            else
            {
                AMDebug.LogWarning("Ad request failed: the internet is not reachable.");
                OnAdRetrievalFailed?.Invoke();
            }
        }

        private async void OnAdInCycleReady(AdRequestResult adRequestResult, IInternalAdSequence sequence, int adIndex)
        {
            try
            {
                // The sequence loads the ad at this index using the creation utility, which
                // returns null on any download failure.
                var audioAd = await sequence.Load(this.adCreationUtility, adIndex);

                // Each index still gets exactly one callback, with a null ad on failure.
                if (audioAd == null)
                {
                    OnAdInCycleRequestCompleted?.Invoke(null, adIndex);
                    return;
                }

                OnAdInCycleRequestCompleted?.Invoke(audioAd, adIndex);
            }
            catch (Exception e)
            {
                AMDebug.LogDebug("Failure while preparing InternalAudioAd object: " + e.Message);
                OnAdInCycleRequestCompleted?.Invoke(null, adIndex);
            }
        }

        private void OnAdRetrievalCompleted(AdRequestResult adRequestResult)
        {
            // Only these three results count as failures here; any other result is left to the
            // sequence and per-ad handlers.
            if (adRequestResult is AdRequestResult.Failed or AdRequestResult.FrequencyCapReached or AdRequestResult.NoAdAvailable)
            {
                OnAdRetrievalFailed?.Invoke();
            }
        }
        
        private void OnAdCycleDataRetrieved(IInternalAdSequence sequence)
        {
            // A null sequence from the controller is reported as a retrieval failure rather than
            // passed on.
            if (sequence == null)
            {
                OnAdRetrievalFailed?.Invoke();
                return;
            }
            
            OnAdCycleRetrievalCompleted?.Invoke(sequence);
        }
    }
}
