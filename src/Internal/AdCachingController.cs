/*
 * Keeps one pre-fetched ad sequence per cache-enabled ad unit, so a sequence is ready before
 * playback asks for it. A completed session request sets up the slots and starts a round. In a
 * round, each empty, uncapped slot gets an asynchronous request, and the round ends when its last
 * request finishes. A round with any failure is retried, either at once or after the session's
 * interval, until the session's retry count is used up; a successful download or a finished ad
 * request resets that count. Starting an ad cycle empties its unit's slot, and completing one
 * starts a refill round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    internal class AdCachingController : IAdCachingController
    {
        private readonly ISessionRepository sessionRepository;
        private readonly IAdStorageService adStorageService;
        private readonly IRequestController requestController;
        private readonly ICoroutineUtility coroutineUtility;
        private readonly MonoBehaviour coroutineExecutor;
        private readonly IOsPlugin osPlugin;
        private readonly ILocationService locationService;
        private readonly IAdCreationUtility adCreationUtility;
        private readonly IAdController adController;
        /// <summary>
        /// Started when a retry interval begins. WaitForCachingInterval polls its elapsed time, and
        /// a completed ad cycle stops it.
        /// </summary>
        private ITimer cachingTimer;

        /// <summary>
        /// Set by any failed request in the current round and cleared once the round ends. One
        /// failure among several requests therefore makes the whole round be retried.
        /// </summary>
        private bool cachingFailed;
        /// <summary>
        /// Ad units whose last request hit the frequency cap. They are left out of every round
        /// until the cap handler reports a reset or ResetFailureCounters clears the set.
        /// </summary>
        private HashSet<string> frequencyCappedAdUnits = new HashSet<string>();
        /// <summary>
        /// Number of retry rounds started since the last reset. MaxCachingAttemptsReached compares
        /// it with the session's maximum retries.
        /// </summary>
        private int currentCachingAttempts;
        /// <summary>
        /// Handle to the running interval wait, so a new wait can stop the old one instead of
        /// running two.
        /// </summary>
        private Coroutine currentIntervalCoroutine;

        public event Action<string[]> OnCachedAdDownloaded;
        private readonly IFrequencyCapHandler frequencyCapHandler;
        /// <summary>
        /// Requests started in the current round and not yet completed. CacheAdUnit adds one and
        /// CompleteOperation takes one away.
        /// </summary>
        private int pendingCacheOperations = 0;

        public AdCachingController(ISessionRepository sessionRepository,
            IAdStorageService adStorageService,
            IRequestController requestController,
            ICoroutineUtility coroutineUtility,
            MonoBehaviour coroutineExecutor,
            IOsPlugin osPlugin,
            ILocationService locationService,
            IAdCreationUtility adCreationUtility,
            IAdController adController,
            ITimer cachingTimer,
            IFrequencyCapHandler frequencyCapHandler)
        {
            this.sessionRepository = sessionRepository;
            this.adStorageService = adStorageService;
            this.requestController = requestController;
            this.coroutineUtility = coroutineUtility;
            this.coroutineExecutor = coroutineExecutor;
            this.osPlugin = osPlugin;
            this.locationService = locationService;
            this.adCreationUtility = adCreationUtility;
            this.adController = adController;
            this.cachingTimer = cachingTimer;
            this.frequencyCapHandler = frequencyCapHandler;

            this.frequencyCapHandler.OnFrequencyCapTimerReset += OnFrequencyCapTimerReset;

            // SessionController's event is static, so this handler stays attached until OnDestroy
            // removes it.
            SessionController.OnSessionRequestCompleted += PrepareCachingEnvironment;
            this.requestController.OnAdRequestCompleted += OnAdRequestCompleted;
        }

        private void PrepareCachingEnvironment()
        {
            try
            {
                // A later session attaches the handlers again only after detaching them.
                this.adController.OnAdCycleCompleted -= OnAdCycleCompleted;
                this.adController.OnAdCycleCompleted += OnAdCycleCompleted;
                this.adController.OnAdCycleStarted -= OnAdCycleStarted;
                this.adController.OnAdCycleStarted += OnAdCycleStarted;
                // Only units the session flags for caching get a slot; InitiateCaching walks these
                // keys.
                var adUnitsWithCachedEnabled = this.sessionRepository.GetAdUnitIdsWithCachedEnabled();
                this.adStorageService.SetCachedAdUnits(adUnitsWithCachedEnabled);

                // Each new session gets a fresh retry budget.
                this.currentCachingAttempts = 0;

                InitiateCaching();
            }
            catch (Exception e)
            {
                AMDebug.LogDebug("Failure while preparing the caching environment: " + e.Message);
            }
        }

        private void InitiateCaching()
        {
            // One round at a time: a round still in flight is left to finish, so CompleteOperation
            // can tell when its last request has finished, and the slots it is filling are not
            // asked for twice.
            if (this.pendingCacheOperations > 0)
            {
                return;
            }

            // Each eligible unit adds one to pendingCacheOperations before its request starts.
            // Example: for keys X, Y and Z, where X is filled and Y is capped, only Z is requested
            // and the count becomes 1.
            this.adStorageService.CachedAdSequences.Keys.ToList().ForEach(CacheAdUnitIfEligible);
            // If no unit needed a request, nothing will call CompleteOperation, so the
            // end-of-round check runs here directly.
            if (this.pendingCacheOperations == 0)
            {
                OnCacheAdRequestCompleted();
            }
        }

        private void CacheAdUnitIfEligible(string adUnitId)
        {
            if (IsAdUnitEligibleForCaching(adUnitId))
            {
                CacheAdUnit(adUnitId);
            }
        }

        /// <summary>
        /// A unit is eligible only when it is not frequency capped, is a known slot and its slot is
        /// currently empty.
        /// </summary>
        private bool IsAdUnitEligibleForCaching(string adUnitId)
        {
            if (frequencyCappedAdUnits.Contains(adUnitId))
            {
                return false;
            }

            if (!this.adStorageService.CachedAdSequences.ContainsKey(adUnitId))
            {
                return false;
            }

            if (this.adStorageService.GetCachedAdSequence(adUnitId) != null)
            {
                return false;
            }

            return true;
        }

        private void CacheAdUnit(string adUnitId)
        {
            // Counted before the request starts, so its completion always has a matching
            // decrement.
            this.pendingCacheOperations++;

            coroutineUtility.StartSafeCoroutine(
                coroutineExecutor,
                requestController.GetAdResponseWithCompletion(
                    osPlugin,
                    locationService,
                    adUnitId,
                    (adSequence, internalAdRequestResult) =>
                    {
                        // A capped response does not set cachingFailed, so on its own it never
                        // triggers a retry; the unit waits for a cap reset instead.
                        if (internalAdRequestResult == AdRequestResult.FrequencyCapReached)
                        {
                            frequencyCappedAdUnits.Add(adUnitId);
                            AMDebug.LogDebug($"Ad unit {adUnitId} is frequency capped. Skipping retry until cap reset.");
                            CompleteOperation();
                        }
                        else
                            ProcessCachedAdSequence(adSequence);
                    }));
        }

        /// <summary>
        /// As an async void method, its caller continues at the first await, and the round stays
        /// open until this method reaches CompleteOperation. Every path, including the catch, calls
        /// CompleteOperation exactly once, which keeps the count balanced.
        /// </summary>
        private async void ProcessCachedAdSequence(IInternalAdSequence sequence)
        {
            try
            {
                if (sequence == null)
                {
                    AMDebug.LogDebug($"Processing cached ad sequence failed: Sequence is null. {currentCachingAttempts}");
                    this.cachingFailed = true;
                    CompleteOperation();
                    return;
                }

                var adUnitId = sequence.AdUnitId;

                //Sequence already available in cache. Skip storage.
                if (this.adStorageService.CachedAdSequences[adUnitId] != null)
                {
                    CompleteOperation();
                    return;
                }

                // The sequence is stored only after its ads load; an exception here is caught
                // below and counts as a failure.
                await sequence.LoadAll(this.adCreationUtility, true);

                if (!sequence.HasAds)
                {
                    AMDebug.LogDebug("Processing cached ad sequence failed: Sequence is empty.");
                    this.cachingFailed = true;
                    CompleteOperation();
                    return;
                }

                // A usable download restores the full retry budget and lets capped units back into
                // the next round.
                ResetFailureCounters();

                // Raised once per ad, carrying that ad's acknowledged tracking events.
                sequence.Ads.ToList().ForEach(ad => OnCachedAdDownloaded?.Invoke(ad.TrackingEvents.Acknowledged));

                this.adStorageService.UpdateCachedAdUnit(adUnitId, sequence);
                CompleteOperation();
            }
            catch (Exception e)
            {
                AMDebug.LogDebug("Failure while processing cached ad request: " + e.Message);
                this.cachingFailed = true;
                CompleteOperation();
            }
        }

        /// <summary>
        /// Capped units become eligible again from the next round; no round is started here.
        /// </summary>
        private void OnFrequencyCapTimerReset()
        {
            AMDebug.LogDebug("Frequency cap reset. Clearing frequency capped ad units.");
            frequencyCappedAdUnits.Clear();
        }

        /// <summary>
        /// Runs once per round, when its last request is done, and does nothing unless the round
        /// had a failure.
        /// </summary>
        private void OnCacheAdRequestCompleted()
        {
            if (this.cachingFailed == false)
                return;

            this.cachingFailed = false;

            // Example with a maximum of 3: the first round fails at 0 attempts, and retries then
            // run at attempts 1, 2 and 3. When the round at attempts 3 fails, 3 >= 3 holds and
            // retrying stops.
            if (MaxCachingAttemptsReached())
            {
                return;
            }

            var intervalValue = this.sessionRepository.GetCachedAdInterval();
            if (intervalValue == null)
            {
                AMDebug.LogDebug("Resetting interval timer failed: Interval value is null.");
                return;
            }

            // A zero or negative interval retries at once without a timer.
            if (intervalValue <= 0.0)
            {
                StartCaching();
            }
            else
            {
                StartIntervalTimer((double)intervalValue);
            }
        }

        private bool MaxCachingAttemptsReached()
        {
            return this.currentCachingAttempts >= this.sessionRepository.GetCachedAdMaxRetries();
        }

        private void StartIntervalTimer(double intervalValue)
        {
            // Only one interval wait runs at a time; a new wait replaces the old one.
            if (currentIntervalCoroutine != null)
            {
                coroutineExecutor.StopCoroutine(currentIntervalCoroutine);
                currentIntervalCoroutine = null;
            }

            // The wait below compares this timer's elapsed time against the interval.
            cachingTimer.Start();

            currentIntervalCoroutine = coroutineUtility
                .StartSafeCoroutine(coroutineExecutor, WaitForCachingInterval(intervalValue));
        }

        private IEnumerator WaitForCachingInterval(double intervalValue)
        {
            if (MaxCachingAttemptsReached())
            {
                yield break;
            }

            if (intervalValue <= 0.0)
            {
                yield break;
            }

            // Polls once per frame until the timer's elapsed time reaches the interval.
            while (cachingTimer.GetElapsedTime() < intervalValue)
            {
                yield return null;
            }

            // Re-checked after the wait, since a session start or a reset can change the count,
            // and the maximum is read from the session again.
            if (MaxCachingAttemptsReached())
            {
                currentIntervalCoroutine = null;
                yield break;
            }

            // Cleared before StartCaching, which can lead straight into StartIntervalTimer;
            // otherwise that call would stop this coroutine as the old wait.
            currentIntervalCoroutine = null;
            StartCaching();
        }

        private void StartCaching()
        {
            // Each retry round counts against the maximum. Rounds started by session setup or by a
            // completed ad cycle do not count.
            this.currentCachingAttempts++;
            InitiateCaching();
        }

        /// <summary>
        /// Empties the slot of the unit that starts playing, so the next round treats it as needing
        /// a new sequence.
        /// </summary>
        private void OnAdCycleStarted(AdSequence adSequence)
        {
            try
            {
                this.adStorageService.UpdateCachedAdUnit(adSequence.AdUnitId, null);
            }
            catch (Exception e)
            {
                AMDebug.LogDebug("Failure while clearing cached ad slot upon sequence complete: " + e.Message);
            }
        }

        private void OnAdCycleCompleted(AdSequence adSequence, InternalAdPlaybackStatus adPlaybackStatus)
        {
            try
            {
                // Starts a refill round. If a round is still in flight, InitiateCaching returns
                // without starting requests.
                cachingTimer.Stop();
                InitiateCaching();
            }
            catch (Exception e)
            {
                AMDebug.LogDebug("Failure while updating cached ad slot upon sequence complete: " + e.Message);
            }
        }

        /// <summary>
        /// A finished ordinary request also resets the retry budget and the capped units.
        /// </summary>
        private void OnAdRequestCompleted(AdRequestResult adRequestResult)
        {
            if (adRequestResult == AdRequestResult.Finished)
            {
                ResetFailureCounters();
            }
        }

        private void ResetFailureCounters()
        {
            currentCachingAttempts = 0;
            frequencyCappedAdUnits.Clear();
        }

        /// <summary>
        /// Detaches the handlers this class attached, including the static session event.
        /// </summary>
        public void OnDestroy()
        {
            cachingTimer = null;

            this.adController.OnAdCycleCompleted -= OnAdCycleCompleted;
            this.adController.OnAdCycleStarted -= OnAdCycleStarted;
            this.requestController.OnAdRequestCompleted -= OnAdRequestCompleted;
            SessionController.OnSessionRequestCompleted -= PrepareCachingEnvironment;

            if (frequencyCapHandler != null)
            {
                frequencyCapHandler.OnFrequencyCapTimerReset -= OnFrequencyCapTimerReset;
            }
        }

        /// <summary>
        /// Called once per finished request; the call that brings the count to zero ends the round.
        /// </summary>
        private void CompleteOperation()
        {
            this.pendingCacheOperations--;
            if (this.pendingCacheOperations == 0)
            {
                OnCacheAdRequestCompleted();
            }
        }
    }
}
