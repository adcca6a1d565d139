/*
 * Serves as the plugin's entry point, split into a static stage and an instance stage. The static
 * Init checks settings, stores the OS plugin, location service and optional mediation SDK, builds
 * the shared session repository, and then marks the plugin initialized. The instance constructor
 * reads those statics to build and wire every controller, so Init has to run first; otherwise
 * osPlugin, SessionRepository and PlayerPrefsUtility are still null when they are handed on. Init
 * reports success and runs its init callbacks before it calls SessionController.RequestSessionId,
 * so those callbacks run before the session request is even started. Afterwards the instance
 * forwards host calls for playing, pausing, skipping and custom attributes to its controllers, and
 * OnDestroy tears them down.
 */
using System;
using Calrora.Internal.Utility;
using UnityEngine;
using Calrora.Internal.Interfaces;

namespace Calrora.Internal
{
    public class CalroraPluginController : ICalroraPluginController
    {
        /// <summary>
        /// Static and shared by every instance. It is set only in OnInitializationComplete and
        /// never cleared in this class, so once it is true every later Init call returns early.
        /// </summary>
        public static bool Initialized { get; private set; }
        public static bool IsInitializationInProgress { get; private set; }
        /// <summary>
        /// Invoked once, when initialization succeeds, before the secondary callbacks.
        /// </summary>
        public static Action OnInitCompletedSuccesfully;
        private static IOsPlugin osPlugin = null;
        private static ILocationService locationService = null;
        private static IMediationAdapterSdk mediationAdapterSdk = null;
        private static ICoroutineUtility coroutineUtility;
        private static IExceptionHandler exceptionHandler;
        private static IScreenUtility screenUtility;
        private static IPlayerPrefsUtility PlayerPrefsUtility { get; set; }
        public static ISessionRepository SessionRepository { get; private set; }
        /// <summary>
        /// A multicast delegate that runs only from OnInitializationComplete. Handlers appended
        /// after a successful Init never run from this class, because repeat Init calls return
        /// before reaching that method.
        /// </summary>
        private static Action<bool> secondaryInitCallbackActions;

        private readonly MonoBehaviour coroutineExecutor;
        private readonly IAdController adController;
        private readonly IRequestController requestController;
        private readonly IPlaybackController playbackController;
        private readonly CallbackController callbackController;
        private readonly IPauseController pauseController;
        private readonly IOpenMeasurementController openMeasurementController;
        private readonly IMediationAdapterController mediationAdapterController;
        private readonly IDeveloperUtility developerUtility;
        private readonly ICalroraSettings calroraSettings;
        private readonly IOsPluginController osPluginController;
        private readonly IGifHandler gifHandler;
        private readonly ITrackingEventController trackingEventController;
        private readonly IRuntimeThreadDispatcher runtimeThreadDispatcher;
        private readonly IFrequencyCapHandler frequencyCapHandler;
        private readonly IUIController uiController;
        private readonly IAdCachingController adCachingController;
        private readonly IAdStorageService adStorageService;
        private readonly IAdCreationUtility adCreationUtility;
        private readonly ITapCounterUtility tapCounterUtility;
        private Coroutine requestAndPlayAdCoroutine;
        private readonly Func<bool> onAdRequestedByMediationAdapter;

        public static void Init(IOsPlugin osPlugin, ICalroraSettings calroraSettings,
            ILocationService locationService, IMediationAdapterSdk mediationAdapterSdk, IExceptionHandler exceptionHandler, Action<bool> callback)
        {
            // A repeat call reports success only to its own callback; it changes no state and
            // fires neither OnInitCompletedSuccesfully nor the secondary callbacks.
            if (Initialized)
            {
                AMDebug.LogWarning("CalroraPlugin is already initialized.");
                callback?.Invoke(true);
                return;
            }
            // A missing settings asset or a missing service throws, but a missing API key only
            // reports false through the callback and leaves the plugin uninitialized.
            if (calroraSettings == null)
            {
                throw new Exception("Failed to get Calrora Settings asset.");
            }

            if (string.IsNullOrEmpty(calroraSettings.ApiKey))
            {
                AMDebug.LogError("Failed to initialize Calrora, no API key entered in the Calrora Settings Window (Tools > Calrora Settings).");
                callback?.Invoke(false);
                return;
            }

            if (osPlugin == null)
            {
                throw new Exception("osPlugin is null.");
            }

            if (locationService == null)
            {
                throw new Exception("locationService is null.");
            }

            CalroraPluginController.osPlugin = osPlugin;
            CalroraPluginController.locationService = locationService;

            // The mediation SDK is optional. When it is null the static field stays null, and no
            // instance creates a MediationAdapterController.
            if (mediationAdapterSdk != null)
            {
                AMDebug.Log("Connecting with mediation SDK Adaptor.");
                CalroraPluginController.mediationAdapterSdk = mediationAdapterSdk;
                mediationAdapterSdk.Initialize();
            }

            // This flag is cleared synchronously inside OnInitializationComplete before any
            // callback runs, so it is true only for the few steps in between.
            IsInitializationInProgress = true;
            CalroraPluginController.exceptionHandler = exceptionHandler;
            coroutineUtility = new CoroutineUtility(exceptionHandler);
            screenUtility = new ScreenUtility();
            PlayerPrefsUtility = new PlayerPrefsUtility(new SemanticVersionManager());
            SessionRepository = new SessionRepository(PlayerPrefsUtility);
            // Initialized becomes true and every callback runs before RequestSessionId is called,
            // so code in those callbacks cannot rely on a session request having been made.
            OnInitializationComplete(true);
            callback?.Invoke(true);
            SessionController.RequestSessionId(new WebRequestFactory(SessionRepository), osPlugin,
                locationService, calroraSettings, exceptionHandler, SessionRepository, coroutineUtility, screenUtility, PlayerPrefsUtility);
        }

        public static void AppendOnInitCallback(Action<bool> callback)
        {
            secondaryInitCallbackActions += callback;
        }

        /// <summary>
        /// With no API key the constructor returns before assigning anything, so every controller
        /// field stays null. OnUpdate, OnApplicationFocus, OnApplicationPause and OnDestroy use
        /// null-conditional calls and then do nothing.
        /// </summary>
        internal CalroraPluginController(MonoBehaviour coroutineExecutor, IExceptionHandler exceptionHandler,
            ICalroraSettings calroraSettings, Callbacks callbacks, UiElements uiElements, Func<bool> onAdRequestedByMediationAdapter)
        {
            if (string.IsNullOrEmpty(calroraSettings.ApiKey))
            {
                return;
            }

            // Replaces the static exceptionHandler and coroutineUtility set by Init with ones
            // built from this instance's handler.
            CalroraPluginController.exceptionHandler = exceptionHandler;
            coroutineUtility = new CoroutineUtility(exceptionHandler);
            this.coroutineExecutor = coroutineExecutor;
            this.calroraSettings = calroraSettings;
            // Objects are built in dependency order, and each one receives only objects created
            // above it. For example, requestController comes before adCreationUtility and the
            // retrieval service, and adController comes before the UI, caching, tracking, callback
            // and measurement controllers that use it.
            IWebRequestFactory webRequestFactory = new WebRequestFactory(SessionRepository);
            developerUtility = new DeveloperUtility(PlayerPrefsUtility);
            runtimeThreadDispatcher = new RuntimeThreadDispatcher();
            IApplicationUtility applicationUtility = new ApplicationUtility();
            adStorageService = new AdStorageService();
            gifHandler = new GifHandler(coroutineExecutor, exceptionHandler, runtimeThreadDispatcher, coroutineUtility);
            pauseController = new PauseController();
            tapCounterUtility = new TapCounterUtility();
            playbackController = new PlaybackController(coroutineExecutor, osPlugin, pauseController, 
            this.calroraSettings, gifHandler, SessionRepository, coroutineUtility, exceptionHandler);
            frequencyCapHandler = new FrequencyCapHandler(SessionRepository, coroutineExecutor);
            IClickthroughController clickthroughController = new ClickthroughController(coroutineExecutor,
                playbackController, applicationUtility, coroutineUtility, osPlugin);
            osPluginController = new OsPluginController(pauseController, playbackController,
                osPlugin, calroraSettings, applicationUtility, runtimeThreadDispatcher, SessionRepository);
            requestController = new RequestController(webRequestFactory,
                applicationUtility, developerUtility, coroutineExecutor, this.calroraSettings, 
                exceptionHandler, gifHandler, SessionRepository, coroutineUtility, frequencyCapHandler, screenUtility, tapCounterUtility, PlayerPrefsUtility);
            adCreationUtility = new AdCreationUtility(requestController);
            IAdRetrievalService adRetrievalService = new AdRetrievalService(requestController, osPlugin, locationService,
                coroutineUtility, coroutineExecutor, adCreationUtility, adStorageService, applicationUtility);
            adController = new AdController(adRetrievalService, playbackController, coroutineUtility,
                coroutineExecutor, osPlugin, osPluginController, frequencyCapHandler, new Timer(), 
                uiElements.unmutePrompt != null);
            uiController = new UIController(adController, playbackController, pauseController,
             clickthroughController, osPlugin, uiElements, exceptionHandler, gifHandler,
             SessionRepository, osPluginController, new BannerAnimationService(osPlugin, coroutineExecutor, pauseController));
            adCachingController = new AdCachingController(SessionRepository, adStorageService, requestController, coroutineUtility, coroutineExecutor, osPlugin, locationService, adCreationUtility, adController, new Timer(), frequencyCapHandler);
            trackingEventController = new TrackingEventController(coroutineExecutor, webRequestFactory, requestController,
                playbackController, adController, uiController, clickthroughController, this.calroraSettings, exceptionHandler, applicationUtility, coroutineUtility, adCachingController);
            // CallbackController subscribes to events on the playback, ad and clickthrough
            // controllers in its constructor, so all three must already exist here.
            callbackController = new CallbackController(playbackController, callbacks, adController, clickthroughController);
            openMeasurementController = new OpenMeasurementController(adController, trackingEventController, exceptionHandler, SessionRepository, osPlugin, osPluginController, applicationUtility);

            // This reads the static SDK reference, which is set only by Init.
            if (mediationAdapterSdk != null)
            {
                mediationAdapterController = new MediationAdapterController(mediationAdapterSdk, osPlugin,
                requestController,  playbackController, adController, trackingEventController, 
                    onAdRequestedByMediationAdapter, exceptionHandler, SessionRepository);
            }
        }

        public void OnUpdate()
        {
            // Forwards the per-frame tick. The mediation controller is null when no SDK was given,
            // and every field is null when construction stopped early.
            mediationAdapterController?.OnUpdate();
            runtimeThreadDispatcher?.OnUpdate();
            tapCounterUtility?.OnUpdate();
        }

        public void OnApplicationFocus(bool hasFocus)
        {
            osPluginController?.OnApplicationFocus(hasFocus);
        }

        public void OnApplicationPause(bool pauseState)
        {
            osPluginController?.OnApplicationPause(pauseState);
        }

        public bool IsAdAvailable(string adUnitId)
        {
            // A cached sequence that holds ads answers first. Otherwise the availability last
            // stored in the session repository for this unit is returned.
            var cachedAdSequence = adStorageService.GetCachedAdSequence(adUnitId);
            if (cachedAdSequence is not null && cachedAdSequence.HasAds)
            {
                return true;
            }
            return SessionRepository.GetAdsAvailable(adUnitId);
        }

        public AdEcpm GetAdEcpm(string adUnitId)
        {
            // Sources are tried in this order: the ad now playing, then the first ad of the cached
            // sequence, then the values stored in the session repository. While an ad is playing,
            // its values are returned whatever adUnitId is passed.
            if (playbackController.AdHasBegunPlaying && adController.CurrentAudioAd is not null)
            {
                return new AdEcpm(adController.CurrentAudioAd.Ecpm, adController.CurrentAudioAd.EcpmCurrency);
            }
            var cachedAdSequence = adStorageService.GetCachedAdSequence(adUnitId);
            if (cachedAdSequence != null && cachedAdSequence.HasAds)
            {
                var audioAd = cachedAdSequence.GetAd(0);
                return new AdEcpm(audioAd.Ecpm, audioAd.EcpmCurrency);
            }
            string currency = SessionRepository.GetEcpmCurrency(adUnitId);
            float ecpm = SessionRepository.GetEcpm(adUnitId);
            return new AdEcpm(ecpm, currency);
        }

        public bool PlayAd(string adUnitId, AudioSource audioSource, Moment moment = null)
        {
            if (!Initialized)
            {
                AMDebug.LogError("Can't request and play ad, Calrora plugin is not initialized.");
                return false;
            }

            // Only one request or playback may run at a time. Initialized is static, so it is
            // checked before any instance controller is used.
            if (adController.AdRequestInProgress || playbackController.AdHasBegunPlaying)
            {
                AMDebug.LogWarning("Can't request ad, one is already requesting or playing.");
                return false;
            }

            if (string.IsNullOrEmpty(calroraSettings.ApiKey))
            {
                AMDebug.LogError($"Can't request and play ad, no API key entered in the Calrora Settings Window (Tools > Calrora Settings).");
                return false;
            }

            // When a custom banner is in use, allowing markup is forced on before the request is
            // made.
            if (uiController.IsCustomBannerUsed())
            {
                requestController.OverwriteAllowMarkup(true);
            }

            // Returns true once the request has been started, not once an ad plays. A later
            // failure reaches the host through onAdFailed.
            adController.RequestAndPlayAd(audioSource, adUnitId, moment: moment);
            return true;
        }
            

        public void SetCustomUser(string type, string id)
        {
            developerUtility.SetCustomUser(type, id);
        }

        /// <summary>
        /// An empty key or value is logged and dropped. Otherwise TryCustomAttributeAddition
        /// decides whether the attribute is added.
        /// </summary>
        public void RequestCustomAttributeAddition(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                AMDebug.Log("Failed to add custom attribute: Key is null or empty.");
                return;
            }
            if (string.IsNullOrEmpty(value))
            {
                AMDebug.Log($"Failed to add custom attribute: Value for {key} is null or empty.");
                return;
            }
            requestController.TryCustomAttributeAddition(key, value);
        }

        public void RequestCustomAttributeRemoval(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                AMDebug.Log("Failed to remove custom attribute: Key is null or empty.");
                return;
            }
            requestController.TryCustomAttributeRemoval(key);
        }

        public void RequestAllCustomAttributesRemoval()
        {
            requestController.TryAllCustomAttributesRemoval();
        }

        /// <summary>
        /// Adds just one pause reason. GetAdStatus reports Paused while any reason is held, so
        /// ResumePausedAd removes only this reason, and an ad held by other reasons stays paused.
        /// </summary>
        public void PauseAd()
        {
            pauseController.AddPauseReason(AdPauseReason.PauseMethodCalled);
        }



        public void ResumePausedAd()
        {
            pauseController.RemovePauseReason(AdPauseReason.PauseMethodCalled);
        }

        public void SkipAd()
        {
            playbackController.SkipAd();
        }

        public void StopAd()
        {
            playbackController.StopAd();
        }

        /// <summary>
        /// unitId is not used; the result describes whichever ad is playing.
        /// </summary>
        public AdStatus GetAdStatus(string unitId)
        {
            if (!playbackController.AdHasBegunPlaying)
                return AdStatus.Idle;

            return pauseController.HasPauseReasons ? AdStatus.Paused : AdStatus.Playing;
        }

        /// <summary>
        /// playbackController.OnDestroy is called only while an ad has begun playing. The other
        /// controllers are torn down every time, and adController is disposed only if it implements
        /// IDisposable.
        /// </summary>
        public void OnDestroy() {
            if (playbackController != null) {
                if (playbackController.AdHasBegunPlaying) {
                    playbackController.OnDestroy();
                }
            }

            adCachingController?.OnDestroy();
            (adController as IDisposable)?.Dispose();
            osPluginController?.OnDestroy();
            trackingEventController?.OnDestroy();
            callbackController?.OnDestroy();
            uiController?.OnDestroy();
            openMeasurementController?.OnDestroy();
            mediationAdapterController?.OnDestroy();
        }

        /// <summary>
        /// Init calls this only with true, and a false value changes nothing. If a handler throws,
        /// the error is logged and the remaining handlers and the runtime log are skipped, but
        /// Initialized is already true by then.
        /// </summary>
        private static void OnInitializationComplete(bool success)
        {
            try
            {
                if (success)
                {
                    Initialized = true;
                    IsInitializationInProgress = false;
                    OnInitCompletedSuccesfully?.Invoke();
                    secondaryInitCallbackActions?.Invoke(true);
                    AMDebug.RuntimeInitializationLog();
                }
            }
            catch (Exception e)
            {
                AMDebug.LogError("Failed to initialize Calrora: " + e.Message);
            }
        }
    }
}
