/*
 * Fetches ads, then downloads their audio and companion banners. It turns coroutine-based web
 * requests into events, callbacks or awaited tasks. A real-time request runs through
 * GetAdResponseWithCallbacks, which raises OnAdRequestStarted, then OnAdRequestCompleted, then
 * OnAdInCycleRequestCompleted for each ad in the returned cycle. GetAdResponseWithCompletion
 * serves background caching: it reports through a callback and stays quiet in the console. Both
 * build an AdRequestDto from settings, regulatory state, frequency counts and custom attributes,
 * and both share HandleNonSuccessfulAdResponse, which throws for several failure kinds.
 * GetAudioClip and GetBanner run a coroutine on the supplied MonoBehaviour and complete a
 * TaskCompletionSource, so callers can await the media.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrora.Internal.Dtos;
using Calrora.Internal.Interfaces;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    /// <summary>
    /// Every collaborator is injected. Between calls the controller keeps only RequestId, the
    /// published-completion flag, the allow-markup override and the custom attribute dictionary.
    /// </summary>
    internal class RequestController : IRequestController
    {
        public event Action OnAdRequestStarted;
        public event Action<AdRequestResult> OnAdRequestCompleted;
        public event Action<IInternalAdSequence> OnAdCycleDataRetrieved;
        public event Action<AdRequestResult, IInternalAdSequence, int> OnAdInCycleRequestCompleted;
        /// <summary>
        /// Cleared at the start of each real-time request and then set to each ad's id as the cycle
        /// is walked. After a cycle of three ads it holds the third ad's id. A failed request
        /// leaves it empty.
        /// </summary>
        public string RequestId { get; private set; } = string.Empty;
        
        /// <summary>
        /// Sent as the allow-markup value in every ad request from either path. It starts true and
        /// changes through OverwriteAllowMarkup or, since the field is public, through direct
        /// assignment.
        /// </summary>
        public bool overwrittenAllowMarkupValue = true;
        /// <summary>
        /// Guards the Finished raise of OnAdRequestCompleted. Only GetAdResponseWithCallbacks
        /// resets it, but both request paths set it, so whichever path reaches success first after
        /// a reset raises the event and the other does not.
        /// </summary>
        private bool isPublicRequestCompletedFired = false;
        private const string GifMimeType = "image/gif";
        /// <summary>
        /// Passed into the AdRequestDto of both request paths. TryAllCustomAttributesRemoval sets
        /// it to null and TryCustomAttributeAddition recreates it.
        /// </summary>
        private Dictionary<string, string> customAttributes;
        /// <summary>
        /// Limits enforced by TryCustomAttributeAddition: at most 5 distinct keys, keys up to 50
        /// characters and values up to 100, counted as string Length.
        /// </summary>
        private const int MaximumCustomAttributesCount = 5;
        private const int MaximumCustomAttributeKeyCharacters = 50;
        private const int MaximumCustomAttributeValueCharacters = 100;

        /// <summary>
        /// Read only when Application.isEditor is true. FailAdBid makes both ad paths treat the
        /// response as NotAvailable. FailToLoadBanner skips the banner download, so the banner is
        /// built with no texture.
        /// </summary>
        internal static bool FailAdBid { get; set; }
        internal static bool FailToLoadBanner { get; set; }

        /// <summary>
        /// The inner coroutines started here, including the advertising id fetch and the audio and
        /// banner downloads, run on this MonoBehaviour through coroutineUtility.StartSafeCoroutine.
        /// </summary>
        private readonly MonoBehaviour coroutineExecutor;
        private readonly IWebRequestFactory webRequestFactory;
        private readonly IApplicationUtility applicationUtility;
        private readonly IDeveloperUtility developerUtility;
        private readonly IScreenUtility screenUtility;
        private readonly ICalroraSettings calroraSettings;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IGifHandler gifHandler;
        private readonly ISessionRepository sessionRepository;
        private readonly ICoroutineUtility coroutineUtility;
        private readonly IFrequencyCapHandler frequencyCapHandler;
        private readonly ITapCounterUtility tapCounterUtility;
        private readonly IPlayerPrefsUtility playerPrefsUtility;

        /// <summary>
        /// Starts with an empty attribute dictionary, so attributes added before the first request
        /// are kept and sent.
        /// </summary>
        internal RequestController(IWebRequestFactory webRequestFactory,
            IApplicationUtility applicationUtility,
            IDeveloperUtility developerUtility,
            MonoBehaviour coroutineExecutor,
            ICalroraSettings calroraSettings,
            IExceptionHandler exceptionHandler,
            IGifHandler gifHandler,
            ISessionRepository sessionRepository,
            ICoroutineUtility coroutineUtility,
            IFrequencyCapHandler frequencyCapHandler,
            IScreenUtility screenUtility,
            ITapCounterUtility tapCounterUtility,
            IPlayerPrefsUtility playerPrefsUtility)
        {
            this.webRequestFactory = webRequestFactory;
            this.applicationUtility = applicationUtility;
            this.coroutineExecutor = coroutineExecutor;
            this.developerUtility = developerUtility;
            this.calroraSettings = calroraSettings;
            this.exceptionHandler = exceptionHandler;
            this.gifHandler = gifHandler;
            this.sessionRepository = sessionRepository;
            this.coroutineUtility = coroutineUtility;
            this.frequencyCapHandler = frequencyCapHandler;
            this.screenUtility = screenUtility;
            this.tapCounterUtility = tapCounterUtility;
            this.playerPrefsUtility = playerPrefsUtility;

            customAttributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// The caller must run this as a coroutine. On success the order is: OnAdRequestStarted,
        /// OnAdCycleDataRetrieved with the whole sequence, OnAdRequestCompleted(Finished) at the
        /// first ad unless already raised, then OnAdInCycleRequestCompleted for each index.
        /// Exceptions thrown by HandleNonSuccessfulAdResponse leave the coroutine after the web
        /// request is disposed. The moment and the tap count are sent only by this real-time path.
        /// </summary>
        public IEnumerator GetAdResponseWithCallbacks(IOsPlugin osPlugin, ILocationService locationService, string adUnitId, Moment moment = null)
        {
            AMDebug.Log("Ad request started" + (calroraSettings.ForceTestAds ? " (requesting a test ad)" : string.Empty) + ".");
            // Both are reset before any event, so OnAdRequestStarted listeners see an empty id and
            // the Finished event can be raised again for this request.
            RequestId = string.Empty;
            isPublicRequestCompletedFired = false;

            OnAdRequestStarted?.Invoke();
            // With no connection no request is built. Listeners get Started, then Failed, and no
            // cycle events.
            if (!applicationUtility.Connected)
            {
                AMDebug.LogWarning("Ad request failed: the internet is not reachable.");
                OnAdRequestCompleted?.Invoke(AdRequestResult.Failed);
                yield break;
            }
            // Rebuilt for each request from the stored COPPA value. A null from GetCoppaApplies
            // counts as not applying.
            var regulatoryService = new RegulatoryService(playerPrefsUtility,
                osPlugin,
                sessionRepository.GetCoppaApplies());
            var isCoppaApplied = regulatoryService.GetCoppaApplies() ?? false;
            // The advertising id fetch finishes before the request body is built. The device id
            // utility and tracking preferences are created only afterwards, from the settings and
            // AdvertisingIdUtility.HasConsent.
            yield return coroutineUtility.StartSafeCoroutine(coroutineExecutor, AdvertisingIdUtility.FetchAdvertisingId(
                osPlugin, 
                coroutineExecutor, 
                calroraSettings.SendAdvertisingId,
                calroraSettings.OnlySendContextualSignals, 
                calroraSettings.SendIdfvOrAndroidIdAsAFallback, 
                isCoppaApplied, 
                coroutineUtility, 
                applicationUtility));
            
            // When COPPA applies or location use is off, a null location service goes into the
            // DTO. The per-unit and total frequency counts are read now, after the advertising id
            // wait. The first false marks the slot where the caching path passes true.
            var adWebRequest = webRequestFactory.CreateAdWebRequest(new AdRequestDto(
                osPlugin,
                isCoppaApplied || !calroraSettings.UseLocation ? null : locationService,
                developerUtility,
                GetDeviceIdUtility(), 
                calroraSettings.ForceTestAds,
                calroraSettings.SendConsentStrings,
                customAttributes,
                GetCurrentTrackingPreferences(),
                sessionRepository,
                screenUtility,
                false,
                adUnitId,
                frequencyCapHandler.GetAdCountForUnit(adUnitId),
                frequencyCapHandler.GetTotalAdCounts(),
                false,
                overwrittenAllowMarkupValue,
                moment,
                tapCounterUtility.TapsSinceLastReset,
                regulatoryService), calroraSettings.ApiKey);
            
            // Yields until the request finishes. The result is read only afterwards.
            yield return adWebRequest.Send();
            
            // Used for tests only
            RequestResult adRequestResult = Application.isEditor && FailAdBid ? RequestResult.NotAvailable : adWebRequest.GetRequestResult();
            
            // Any non-success result goes to HandleNonSuccessfulAdResponse, which raises
            // OnAdRequestCompleted itself. Some results make it throw. The request is disposed on
            // both branches, and the exception is rethrown so the coroutine ends with it. Example:
            // Timeout raises Failed, then throws AdRequestTimeoutException.
            if (adRequestResult != RequestResult.Success)
            {
                try
                {
                    HandleNonSuccessfulAdResponse(adRequestResult, adWebRequest, true);
                }
                catch (Exception)
                {
                    adWebRequest.Dispose();
                    throw;
                }

                adWebRequest.Dispose();
                yield break;
            }
            
            // reset taps count after successful get ad request 
            tapCounterUtility.ResetTapCount();
            
            // A null response is treated as a decode failure, and that case always throws from
            // HandleNonSuccessfulAdResponse after raising Failed. The tap count has already been
            // reset by then.
            var adResponseDto = adWebRequest.GetAdResponse();
            if (adResponseDto == null)
            {
                try
                {
                    HandleNonSuccessfulAdResponse(RequestResult.JsonDecodeFailed, adWebRequest, true);
                }
                catch (Exception)
                {
                    adWebRequest.Dispose();
                    throw;
                }

                adWebRequest.Dispose();
                yield break;
            }

            // Disposed once the DTO is held, because nothing below reads the web request.
            adWebRequest.Dispose();

            // An empty or missing cycle ends with Failed and no OnAdCycleDataRetrieved. RequestId
            // stays empty, and the exception handler keeps whatever id it held before.
            if (adResponseDto.ads == null || adResponseDto.ads.Length == 0)
            {
                AMDebug.LogDebug("Invalid ad data: empty or null ads.");
                OnAdRequestCompleted?.Invoke(AdRequestResult.Failed);
                yield break;
            }
            var sequence = new InternalAdSequence(adResponseDto);

            // Listeners receive the whole sequence before any per-ad event. Exceptions recorded
            // from here on carry this response's id, and unlike the caching path this id is left
            // in place.
            OnAdCycleDataRetrieved?.Invoke(sequence);
            exceptionHandler.CurrentAdRequestId = adResponseDto.id;

            var adCycleDto = adResponseDto.ads;
            // Each ad is reported in order with its index into the same sequence. A listener's
            // exception is caught for that index, which is then reported as Failed, and the loop
            // moves on to the next ad.
            for (int adIndex = 0; adIndex < adCycleDto.Length; adIndex++)
            {
                var adDto = adCycleDto[adIndex];
                RequestId = adDto.id;
                // Raised at the first index rather than after the loop, so Finished comes before
                // every per-ad event. The flag stops a second raise, including one already made by
                // a caching success.
                if (!isPublicRequestCompletedFired)
                {
                    isPublicRequestCompletedFired = true;
                    OnAdRequestCompleted?.Invoke(AdRequestResult.Finished);
                }
                
                try
                {
                    // An ad whose creative or creative URL is null is reported as Failed for its
                    // index without stopping the cycle. Example: three ads where only the second
                    // lacks a URL give Finished for 0, Failed for 1 and Finished for 2.
                    if (adDto?.creative?.url == null)
                    {
                        AMDebug.LogDebug($"Invalid ad data for index {adIndex}: missing creative URL");
                        OnAdInCycleRequestCompleted?.Invoke(AdRequestResult.Failed, sequence, adIndex);
                        continue;
                    }
                    OnAdInCycleRequestCompleted?.Invoke(AdRequestResult.Finished, sequence, adIndex);
                }
                catch (Exception ex)
                {
                    // Reached when a listener of OnAdInCycleRequestCompleted throws. The same
                    // listeners are then told Failed for this index.
                    AMDebug.LogError($"Failed to create RawAudioAd for index {adIndex}: {ex.Message}");
                    OnAdInCycleRequestCompleted?.Invoke(AdRequestResult.Failed, sequence, adIndex);
                    continue;
                }

            }
        }

        /// <summary>
        /// This function is used by the precache manager to ingest an ad, as it does not require real time callbacks
        /// </summary>
        public IEnumerator GetAdResponseWithCompletion(IOsPlugin osPlugin, ILocationService locationService, string adUnitId, Action<IInternalAdSequence, AdRequestResult> completionCallback)
        {
            // The callback gets null with Failed. No class event fires on this path's failures,
            // because HandleNonSuccessfulAdResponse is called with real-time off.
            if (!applicationUtility.Connected)
            {
                AMDebug.LogDebug("Ad caching request failed: the internet is not reachable.");
                completionCallback?.Invoke(null, AdRequestResult.Failed);
                yield break;
            }

            var regulatoryService = new RegulatoryService(playerPrefsUtility,
                osPlugin,
                sessionRepository.GetCoppaApplies());
            var isCoppaApplied = regulatoryService.GetCoppaApplies() ?? false;
            yield return coroutineUtility.StartSafeCoroutine(coroutineExecutor, AdvertisingIdUtility.FetchAdvertisingId(
                osPlugin, 
                coroutineExecutor, 
                calroraSettings.SendAdvertisingId,
                calroraSettings.OnlySendContextualSignals, 
                calroraSettings.SendIdfvOrAndroidIdAsAFallback, 
                isCoppaApplied, 
                coroutineUtility, 
                applicationUtility));

            
            // Differs from the real-time build only in passing true where that path passes false,
            // and null for the moment and tap count. Caching therefore neither sends nor resets
            // the tap count.
            var adWebRequest = webRequestFactory.CreateAdWebRequest(new AdRequestDto(osPlugin,
                isCoppaApplied || !calroraSettings.UseLocation ? null : locationService, developerUtility,
                GetDeviceIdUtility(), 
                calroraSettings.ForceTestAds, 
                calroraSettings.SendConsentStrings, 
                customAttributes,
                GetCurrentTrackingPreferences(), 
                sessionRepository, 
                screenUtility, 
                true, 
                adUnitId, 
                frequencyCapHandler.GetAdCountForUnit(adUnitId), 
                frequencyCapHandler.GetTotalAdCounts(), 
                false, 
                overwrittenAllowMarkupValue,
                null,
                null,
                regulatoryService), calroraSettings.ApiKey);
            yield return adWebRequest.Send();

            // Used for tests only
            RequestResult adRequestResult = Application.isEditor && FailAdBid ? RequestResult.NotAvailable : adWebRequest.GetRequestResult();

            // Only FrequencyReached maps to its own result. Every other failure, including
            // NotAvailable, reaches the callback as Failed. If the handler throws, the throw
            // happens before the normal callback, so the catch delivers the single Failed result,
            // disposes and rethrows.
            if (adRequestResult != RequestResult.Success)
            {
                try
                {
                    AdRequestResult result = AdRequestResult.Failed;
                    if (adRequestResult == RequestResult.FrequencyReached)
                    {
                        result = AdRequestResult.FrequencyCapReached;
                    }
                    HandleNonSuccessfulAdResponse(adRequestResult, adWebRequest, false);
                    completionCallback?.Invoke(null, result);
                    adWebRequest.Dispose();
                    yield break;
                }
                catch (Exception)
                {
                    completionCallback?.Invoke(null, AdRequestResult.Failed);
                    adWebRequest.Dispose();
                    throw;
                }
            }

            var adResponseDto = adWebRequest.GetAdResponse();
            // Stricter than the real-time check: a missing ad_unit or ads array also counts as a
            // decode failure. The handler throws for that result, so the catch reports Failed to
            // the callback and rethrows.
            if (adResponseDto == null || adResponseDto.ad_unit == null || adResponseDto.ads == null)
            {
                try
                {
                    HandleNonSuccessfulAdResponse(RequestResult.JsonDecodeFailed, adWebRequest, false);
                }
                catch (Exception)
                {
                    completionCallback?.Invoke(null, AdRequestResult.Failed);
                    adWebRequest.Dispose();
                    throw;
                }
                completionCallback?.Invoke(null, AdRequestResult.Failed);
                adWebRequest.Dispose();
                yield break;
            }

            adWebRequest.Dispose();
            // Keeps the id left by a real-time request so it can be restored after the callback.
            var realtimeAdRequestId = exceptionHandler.CurrentAdRequestId;
            exceptionHandler.CurrentAdRequestId = adResponseDto.id;

            // Raises the public Finished event when the flag is unset. That includes a caching
            // success before the first real-time request, since the flag starts false. It also
            // includes one landing while a real-time request still waits for its response, and
            // that request then does not raise the event.
            if (!isPublicRequestCompletedFired)
            {
                isPublicRequestCompletedFired = true;
                OnAdRequestCompleted?.Invoke(AdRequestResult.Finished);
            }

            var sequence = new InternalAdSequence(adResponseDto);

            // The sequence goes to the caller only. OnAdCycleDataRetrieved and the per-ad events
            // are not raised on this path.
            completionCallback?.Invoke(sequence, AdRequestResult.Finished);
            // Restoring the id after the callback keeps exceptions recorded later from being
            // tagged with this response. The real-time path leaves its id set, and a real-time
            // request in flight keeps it for its own reports.
            exceptionHandler.CurrentAdRequestId = realtimeAdRequestId;
        }

        /// <summary>
        /// Bridges the download coroutine to a Task. The coroutine completes the source with the
        /// clip, or with null on its failure paths, and the awaiting caller resumes at that point.
        /// Download failures surface as a null clip rather than an exception.
        /// </summary>
        public async Task<AudioClip> GetAudioClip(string audioUrl, string audioMimeType, bool isRealtimeRequest)
        {
            var taskCompletionSource = new TaskCompletionSource<AudioClip>();
            coroutineUtility.StartSafeCoroutine(coroutineExecutor, RequestAudioClip(audioUrl, audioMimeType, taskCompletionSource, isRealtimeRequest));
            return await taskCompletionSource.Task;
        }

        private IEnumerator RequestAudioClip(string audioUrl, string audioMimeType, TaskCompletionSource<AudioClip> taskCompletionSource, bool isRealtimeRequest)
        {
            if (!applicationUtility.Connected)
            {
                AMDebug.LogDebug("Failed to get audio: the internet is not reachable.");
                taskCompletionSource.SetResult(null);
                yield break;
            }

            IAudioClipWebRequest audioClipWebRequest = webRequestFactory.CreateAudioClipWebRequest(audioUrl, audioMimeType);
            // Send is not yielded here. Completion is polled each frame through IsDone instead.
            audioClipWebRequest.Send();
            yield return new WaitUntil(() => audioClipWebRequest.IsDone);

            // The failure handler logs only for real-time use, records an exception and disposes
            // the request itself, so it is not disposed again here.
            if (audioClipWebRequest.GetRequestResult() != RequestResult.Success)
            {
                HandleNonSuccessfulAudioClipResponse(audioClipWebRequest.GetRequestResult(), audioClipWebRequest, isRealtimeRequest);
                taskCompletionSource.SetResult(null);
                yield break;
            }

            // The finally block disposes the request after the clip is taken, whether GetAudioClip
            // returns or throws. A throw is treated as a parse failure and completes the task with
            // null.
            try
            {
                var audioClip = audioClipWebRequest.GetAudioClip();
                taskCompletionSource.SetResult(audioClip);
                yield break;
            }
            catch
            {
                LogResultToConsole(isRealtimeRequest, "Ad request failed: failed to parse audio (please ensure 'Disable Unity Audio' is not toggled on in 'Project Settings > Audio').", LogType.Error);
                taskCompletionSource.SetResult(null);
                yield break;
            }
            finally
            {
                audioClipWebRequest.Dispose();
            }
        }

        /// <summary>
        /// Same coroutine-to-Task bridge as GetAudioClip. Offline, the task completes with null.
        /// Otherwise it completes with a CompanionBanner whose texture is null when nothing was
        /// downloaded or decoding failed.
        /// </summary>
        public async Task<CompanionBanner> GetBanner(string bannerMimeType, AdCompanionBannerDto adCompanionBannerDto, BannerSize bannerSize, bool isRealtimeRequest)
        {
            var taskCompletionSource = new TaskCompletionSource<CompanionBanner>();
            coroutineUtility.StartSafeCoroutine(coroutineExecutor, RequestBanner(bannerMimeType, adCompanionBannerDto, bannerSize, taskCompletionSource, isRealtimeRequest));
            return await taskCompletionSource.Task;
        }

        private IEnumerator RequestBanner(string bannerMimeType, AdCompanionBannerDto adCompanionBannerDto, BannerSize bannerSize, TaskCompletionSource<CompanionBanner> taskCompletionSource, bool isRealtimeRequest)
        {
            if (!applicationUtility.Connected)
            {
                AMDebug.LogDebug("Failed to get banner: the internet is not reachable.");
                taskCompletionSource.SetResult(null);
                yield break;
            }

            // Non-empty markup selects the web-view banner and skips any download. Traced through
            // GetMediaType: markup present gives WebView whatever the MIME type; no markup with
            // image/gif gives Gif; no markup with image/png, null or empty gives Image.
            bool isWebViewPermittedAndAvailableForAd = !string.IsNullOrEmpty(adCompanionBannerDto.markup);
            IImageWebRequest imageWebRequest = null;
            IGifWebRequest gifWebRequest = null;
            MediaType adMediaType = GetMediaType(bannerMimeType, isWebViewPermittedAndAvailableForAd);
            Texture2D bannerTexture = null;

            if (adMediaType != MediaType.WebView)
            {
                // A missing URL, or the editor-only FailToLoadBanner switch, leaves both requests
                // null. The next block then does nothing, and the banner is built with no texture.
                if (!string.IsNullOrEmpty(adCompanionBannerDto.url) && (!Application.isEditor || !FailToLoadBanner))
                {
                    if (adMediaType == MediaType.Gif)
                    {
                        gifWebRequest = webRequestFactory.CreateGifWebRequest(adCompanionBannerDto.url);
                        // Send is yielded, and IsDone is then awaited as well before the result is
                        // read.
                        yield return gifWebRequest.Send();
                        yield return new WaitUntil(() => gifWebRequest == null || gifWebRequest.IsDone);
                    }
                    else
                    {
                        imageWebRequest = webRequestFactory.CreateImageWebRequest(adCompanionBannerDto.url);
                        yield return imageWebRequest.Send();
                        yield return new WaitUntil(() => imageWebRequest == null || imageWebRequest.IsDone);
                    }
                }
            }

            // Results are read only for the request that matches the media type. Each request is
            // disposed here after its result is handled, because the banner failure handler does
            // not dispose it.
            if (adMediaType != MediaType.WebView)
            {
                if (imageWebRequest != null && adMediaType == MediaType.Image)
                {
                    if (imageWebRequest.GetRequestResult() == RequestResult.Success)
                    {
                        bannerTexture = imageWebRequest.GetImage();
                        // A successful download that does not decode to a texture is logged for
                        // real-time use and recorded. The banner is still created, with a null
                        // texture.
                        if (bannerTexture == null)
                        {
                            LogResultToConsole(isRealtimeRequest, "Ad companion banner image parse failed.", LogType.Warning);
                            exceptionHandler.RecordException(new BannerFailedDecodeException($"URL is {adCompanionBannerDto.url}"));
                        }
                    }
                    else
                    {
                        HandleNonSuccessfulBannerResponse(imageWebRequest.GetRequestResult(), imageWebRequest, MediaType.Image, isRealtimeRequest, adCompanionBannerDto.url);
                    }
                    imageWebRequest.Dispose();
                }
                else if (gifWebRequest != null && adMediaType == MediaType.Gif)
                {
                    if (gifWebRequest.GetRequestResult() == RequestResult.Success)
                    {
                        // Decoding is handed to gifHandler, and the coroutine waits until the
                        // state reaches the first decoded frame or Failed. Only the first frame
                        // becomes the banner texture. A Failed state leaves the texture null.
                        gifHandler.InitiateGifProcessing(gifWebRequest.GetDownloadedData(), adCompanionBannerDto.url);
                        yield return new WaitUntil(() =>
                            gifHandler.CurrentGifPlaybackState == GifPlaybackState.InitialFrameDecoded ||
                            gifHandler.CurrentGifPlaybackState == GifPlaybackState.Failed);

                        if(gifHandler.CurrentGifPlaybackState == GifPlaybackState.InitialFrameDecoded){
                            bannerTexture = gifHandler.GetInitialFrame();
                            if(bannerTexture == null){
                                exceptionHandler.RecordException(new GifInitialFrameDecodeException(null));
                            }
                        }
                    }
                    else
                    {
                        HandleNonSuccessfulBannerResponse(gifWebRequest.GetRequestResult(), gifWebRequest, MediaType.Gif, isRealtimeRequest, adCompanionBannerDto.url);
                    }
                    gifWebRequest.Dispose();
                }
            }

            // Reached on every online path, so the task completes with a banner object whose
            // texture may be null.
            CompanionBanner companionBanner = CompanionBannerFactory.CreateCompanionBanner(bannerTexture, bannerSize, adCompanionBannerDto, adMediaType);
            taskCompletionSource.SetResult(companionBanner);
        }

        /// <summary>
        /// The key length is checked before the value, so a 51-character key fails with the key
        /// message even if the value is also too long. Updating an existing key is allowed at the
        /// limit of 5 entries, but a sixth new key is refused. Example: with keys a to e present,
        /// setting a again replaces its value, while adding f logs the count message.
        /// </summary>
        public void TryCustomAttributeAddition(string key, string value)
        {
            // Recreates the dictionary after TryAllCustomAttributesRemoval has set it to null.
            if (customAttributes == null)
                customAttributes = new Dictionary<string, string>();

            if (key.Length > MaximumCustomAttributeKeyCharacters)
            {
                AMDebug.Log("Failed to add custom attribute: Key characters count limit reached.");
                return;
            }

            if (value.Length > MaximumCustomAttributeValueCharacters)
            {
                AMDebug.Log("Failed to add custom attribute: Value characters count limit reached.");
                return;
            }

            if (customAttributes.ContainsKey(key))
            {
                customAttributes[key] = value;
            }
            else
            {
                if (customAttributes.Count >= MaximumCustomAttributesCount)
                    AMDebug.Log("Failed to add custom attribute: Custom attributes count limit reached.");
                else 
                    customAttributes[key] = value;
            }
        }

        public void TryCustomAttributeRemoval(string key)
        {
            // After TryAllCustomAttributesRemoval the dictionary is null, so a removal then logs
            // that no attributes exist instead of naming the key.
            if (customAttributes == null)
            {
                AMDebug.LogWarning("Failed to remove custom attribute: No custom attributes exist.");
            }
            else
            {
                if (customAttributes.ContainsKey(key))
                    customAttributes.Remove(key);
                else
                    AMDebug.LogWarning($"{key} does not exist in Custom Attributes.");
            }
        }

        /// <summary>
        /// Clears and drops the dictionary. Requests built after this pass a null attribute set
        /// until TryCustomAttributeAddition creates a new one.
        /// </summary>
        public void TryAllCustomAttributesRemoval()
        {
            if (customAttributes == null)
                return;

            customAttributes.Clear();
            customAttributes = null;
        }

        /// <summary>
        /// Maps a failed ad request to console output and, for real-time requests only, an
        /// OnAdRequestCompleted result. NotAvailable and Unknown become NoAdAvailable,
        /// FrequencyReached becomes FrequencyCapReached, and the rest become Failed. Timeout,
        /// InvalidBody, JsonDecodeFailed, NotFound and Failed throw after the event; the other
        /// cases return normally. Callers dispose the web request in both outcomes.
        /// </summary>
        private void HandleNonSuccessfulAdResponse(RequestResult adRequestResult, IAdWebRequest adWebRequest, bool isRealtimeRequest)
        {
            switch (adRequestResult)
            {
                case RequestResult.NotAvailable:
                case RequestResult.Unknown:
                    LogResultToConsole(isRealtimeRequest, "Ad request ended: no ad available.", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.NoAdAvailable, isRealtimeRequest);
                    break;
                case RequestResult.FrequencyReached:
                    LogResultToConsole(isRealtimeRequest, "Ad request ended: the frequency cap for this session has been reached.", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.FrequencyCapReached, isRealtimeRequest);
                    break;
                case RequestResult.IncorrectApiKey:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: authentication error, please check that you have added your asset to the dashboard and your API key is correct.", LogType.Error);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    break;
                case RequestResult.Timeout:
                    // The timeout text is read from the live request, which is why callers dispose
                    // it only after this returns or throws.
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: " + adWebRequest.GetTimeoutErrorString(), LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    throw new AdRequestTimeoutException("Ad request failed: " + adWebRequest.GetTimeoutErrorString());
                case RequestResult.InvalidBody:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: error", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    throw new AdRequestInvalidBodyException(null);
                case RequestResult.JsonDecodeFailed:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: error", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    throw new AdRequestJsonDecodeException("Failed to decode AdRequestDTO response JSON.");
                case RequestResult.NotFound:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: Not found.", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    throw new AdRequestNotFoundException(null);
                case RequestResult.Failed:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: " + adWebRequest.GetRequestErrorString(), LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    throw new AdRequestInternalException("Ad request failed: " + adWebRequest.GetRequestErrorString());
                case RequestResult.AdUnitNotFound:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: ad unit not found.", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    break;
                case RequestResult.DeviceNotAudible:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: device is not audible.", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    break;
                case RequestResult.InvalidAdUnit:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: invalid ad unit.", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    break;
                default:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: error.", LogType.Warning);
                    InvokeAdRequestCallbackIfRealtime(AdRequestResult.Failed, isRealtimeRequest);
                    break;
            }
        }
        
        /// <summary>
        /// Keeps caching requests from raising the public completion event on failure.
        /// </summary>
        private void InvokeAdRequestCallbackIfRealtime(AdRequestResult adRequestResult, bool isRealtimeRequest)
        {
            if (isRealtimeRequest)
                OnAdRequestCompleted?.Invoke(adRequestResult);
        }
        
        private void HandleNonSuccessfulAudioClipResponse(RequestResult adRequestResult, IAudioClipWebRequest audioClipWebRequest, bool isRealtimeRequest)
        {
            // Response details are read before the switch because the request is disposed at the
            // end of this method, and the caller does not dispose it again.
            string timeoutErrorString = audioClipWebRequest.GetTimeoutErrorString();
            long responseCode = audioClipWebRequest.GetRequestResponseCode();
            string errorString = audioClipWebRequest.GetRequestErrorString();
            string url = audioClipWebRequest.Url;
            switch (adRequestResult)
            {
                // Timeout records the timeout text and the bytes downloaded against the total
                // expected. NotFound records the URL. The default case adds the response code and
                // error text.
                case RequestResult.Timeout:
                    LogResultToConsole(isRealtimeRequest, $"Ad request failed: Failed to download audio. {timeoutErrorString} Downloaded {audioClipWebRequest.GetBytesDownloaded()} out of {audioClipWebRequest.GetTotalBytesToDownload()} bytes.", LogType.Warning);
                    exceptionHandler.RecordException(new AudioClipTimeoutException($"Ad request failed: Failed to download audio from {url}{timeoutErrorString} Downloaded {audioClipWebRequest.GetBytesDownloaded()} out of {audioClipWebRequest.GetTotalBytesToDownload()} bytes."));
                    break;
                case RequestResult.NotFound:
                    LogResultToConsole(isRealtimeRequest, $"Ad request failed: Not found.", LogType.Warning);
                    exceptionHandler.RecordException(new AudioClipNotFoundException($"Not found from {url}."));
                    break;
                default:
                    LogResultToConsole(isRealtimeRequest, "Ad request failed: Failed to download audio.", LogType.Warning);
                    exceptionHandler.RecordException(new AudioClipFailedDownloadException($"Ad request failed: Failed to download audio from {url}. Response code: {responseCode} Error: {errorString}"));
                    break;
            }

            audioClipWebRequest.Dispose();
        }

        /// <summary>
        /// Logs for real-time use and records an exception for each result that reaches it.
        /// bannerImageURL appears only in the recorded messages. Unlike the audio handler, it
        /// leaves disposal to RequestBanner.
        /// </summary>
        private void HandleNonSuccessfulBannerResponse(RequestResult adRequestResult, IWebRequest webRequest, MediaType mediaType, bool isRealtimeRequest, string bannerImageURL = null)
        {
            switch (adRequestResult)
            {
                case RequestResult.Timeout:
                    LogResultToConsole(isRealtimeRequest, "Ad companion banner request failed: " + webRequest.GetTimeoutErrorString() + $" Downloaded {webRequest.GetBytesDownloaded()} out of {webRequest.GetTotalBytesToDownload()} bytes.", LogType.Warning);
                    exceptionHandler.RecordException(new BannerTimeoutException("Ad companion banner request failed: " + webRequest.GetTimeoutErrorString() + $" Downloaded {webRequest.GetBytesDownloaded()} out of {webRequest.GetTotalBytesToDownload()} bytes" + " URL is " + bannerImageURL + "."));
                    break;
                case RequestResult.NotFound:
                    LogResultToConsole(isRealtimeRequest, "Ad companion banner request failed: Not found.", LogType.Warning);
                    exceptionHandler.RecordException(new BannerNotFoundException("URL " + bannerImageURL + "."));
                    break;
                default:
                    if (mediaType == MediaType.Gif)
                    {
                        LogResultToConsole(isRealtimeRequest, $"Gif data failed to download. Downloaded {webRequest.GetBytesDownloaded()} out of {webRequest.GetTotalBytesToDownload()} bytes.", LogType.Warning);
                        exceptionHandler.RecordException(new GifDataFailedDownloadException($"Gif data failed to download. Response code: {webRequest.GetRequestResponseCode()} Error: {webRequest.GetRequestErrorString()} Downloaded {webRequest.GetBytesDownloaded()} out of {webRequest.GetTotalBytesToDownload()} bytes" + " URL is " + bannerImageURL + "."));
                    }
                    else
                    {
                        LogResultToConsole(isRealtimeRequest, $"Ad companion banner image download failed. Downloaded {webRequest.GetBytesDownloaded()} out of {webRequest.GetTotalBytesToDownload()} bytes.", LogType.Warning);
                        exceptionHandler.RecordException(new BannerFailedDownloadException($"Ad companion banner image download failed. Response code: {webRequest.GetRequestResponseCode()} Error: {webRequest.GetRequestErrorString()} Downloaded {webRequest.GetBytesDownloaded()} out of {webRequest.GetTotalBytesToDownload()} bytes" + " URL is " + bannerImageURL));
                    }
                    break;
            }
        }

        /// <summary>
        /// Caching requests stay silent. Warnings go through AMDebug.Log rather than a warning
        /// call, errors go through LogError, and any other LogType is dropped.
        /// </summary>
        private void LogResultToConsole(bool isRealtimeRequest, string logText, LogType logType)
        {
            if (!isRealtimeRequest)
                return;

            switch (logType)
            {
                case LogType.Error:
                    AMDebug.LogError(logText);
                    break;
                case LogType.Warning:
                    AMDebug.Log(logText);
                    break;
            }
        }

        /// <summary>
        /// Built fresh for each request, so it picks up the settings and the consent state of
        /// AdvertisingIdUtility as they stand after the id fetch.
        /// </summary>
        private IDeviceIdUtility GetDeviceIdUtility()
        {
            return new DeviceIdUtility(calroraSettings.OnlySendContextualSignals, calroraSettings.DoNotSendAnyDeviceIdsForNonConsentedUsers, AdvertisingIdUtility.HasConsent);
        }

        /// <summary>
        /// Also rebuilt for each request from four settings flags, so a change to those settings
        /// applies to the next request.
        /// </summary>
        private TrackingPreferences GetCurrentTrackingPreferences()
        {
            var trackingPreferencesUtility = new TrackingPreferencesUtility();
            return trackingPreferencesUtility.GetTrackingPreferences(
                calroraSettings.OnlySendContextualSignals, 
                calroraSettings.SendAdvertisingId, 
                calroraSettings.SendIdfvOrAndroidIdAsAFallback, 
                calroraSettings.DoNotSendAnyDeviceIdsForNonConsentedUsers);
        }

        /// <summary>
        /// WebView wins whenever markup is present. Otherwise only the exact string image/gif gives
        /// Gif, so a type with other casing or added parameters falls back to Image.
        /// </summary>
        private static MediaType GetMediaType(string adMimeType, bool isWebViewPermittedAndAvailableForAd)
        {
            if (isWebViewPermittedAndAvailableForAd)
            {
                return MediaType.WebView;
            }
            else if (string.IsNullOrEmpty(adMimeType))
            {
                return MediaType.Image;
            }
            else
            {
                return adMimeType == GifMimeType ? MediaType.Gif : MediaType.Image;
            }
        }

        /// <summary>
        /// Takes effect on the next ad request built by either path, not on one already sent.
        /// </summary>
        public void OverwriteAllowMarkup(bool allowMarkup)
        {
            overwrittenAllowMarkupValue = allowMarkup;
        }
    }
}
