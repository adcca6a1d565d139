/*
 * Presents the plugin as a single Unity component that forwards ad requests, playback control,
 * privacy settings and custom attributes to an internal controller. Awake keeps the first instance
 * in the static pluginInstance, destroys later duplicates, checks references and hides the UI. It
 * then builds the controller either at once or when the controller type's init-completed event
 * fires. Init is static and only runs the assigned InitializationHook. Until the controller type
 * reports Initialized, each public method throws into its own catch, logs the error and returns a
 * fallback value instead of propagating it.
 */
using Calrora.Internal.Utility;
using Calrora.Internal;
using UnityEngine;

namespace Calrora
{
    /// <summary>
    /// Calrora Plugin
    /// </summary>
    [AddComponentMenu("Calrora/Calrora Plugin")]
    [HelpURL("https://developer.sdk-vendor.example/dashboard/developer-guide/latest?page=plugin-prefab")]
    public class CalroraPlugin : MonoBehaviour, ICalroraPlugin
    {
        #region Inspector Variables
        
        /// <summary>
        /// Required: when it is null, CheckComponentReferences throws during Awake, so no instance
        /// is registered and no controller is built.
        /// </summary>
        [SerializeField] [Tooltip("The audio source target for the audio ad.")]
        private AudioSource audioSource;
        /// <summary>
        /// Must be assigned, because HideUiElements calls Hide on it without the presence check it
        /// gives unmutePrompt; it also goes to the controller inside UiElements.
        /// </summary>
        [SerializeField] [Tooltip("The image banner shown to the user when the ad has a companion image.")]
        private Banner mediumRectangleBanner;
        /// <summary>
        /// Must be assigned for the same reason as mediumRectangleBanner.
        /// </summary>
        [SerializeField] [Tooltip("The image banner shown to the user when the ad has a companion image.")]
        private Banner mobileLeaderboardBanner;
        /// <summary>
        /// Optional: a missing prompt only logs a warning in Awake and is skipped when the UI is
        /// hidden.
        /// </summary>
        [SerializeField] [Tooltip("The unmute prompt is shown to the player when the audio is low or the phone is on mute.")]
        private UnmutePrompt unmutePrompt;
        /// <summary>
        /// Read once in Awake by SetupDontDestroyOnLoad; changing it later has no effect on this
        /// component.
        /// </summary>
        [SerializeField] [Tooltip("If true, this GameObject will persist across scene changes.")]
        private bool dontDestroyOnLoad;
        
        #endregion
        
        #region Private Variables

        /// <summary>
        /// Shared across scenes. The first component to reach Awake claims it, later ones destroy
        /// themselves, and OnDestroy clears it only when the owning component goes away.
        /// </summary>
        private static CalroraPlugin pluginInstance;
        /// <summary>
        /// Per-component flag set once CompletePluginSetup has run. It is separate from the static
        /// Initialized flag on the controller type, which is the flag the public methods check.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Single holder behind all the On... properties. The same instance is handed to the
        /// controller, and readonly keeps that reference fixed for the component's lifetime.
        /// </summary>
        private readonly Callbacks callbacks = new Callbacks();
        /// <summary>
        /// Thrown by each public method when the static init flag is false, then caught and logged
        /// by that method's own catch.
        /// </summary>
        private readonly string calroraNotInitializedErrorMessage = "Calrora plugin is not initialized. Please ensure that CalroraPlugin.Init() was called.";
        /// <summary>
        /// Null until CreateCalroraPluginController runs. Lifecycle methods read this field with
        /// ?., while public methods go through the throwing CalroraPluginController property.
        /// </summary>
        private Internal.ICalroraPluginController calroraPluginController; 
        /// <summary>
        /// Created in Awake and passed to the controller; most catch blocks here record their
        /// exception through it.
        /// </summary>
        private IExceptionHandler exceptionHandler;
        /// <summary>
        /// Last unit passed to PlayAd, null before any call; MediationAdapterAdRequestAndPlay
        /// replays it.
        /// </summary>
        private string cachedAdUnitId;
        
        #endregion

        #region Public Variables
        
        /// <summary>
        /// Used to override the audioSource which is by default set as this GameObject's AudioSource.
        /// </summary>
        public AudioSource PlaybackAudioSource { get => audioSource; set => audioSource = value; }
        
        /// <summary>
        /// If true, the SDK will serve Test Ads.
        /// </summary>
        public bool ForceTestAds
        {
            // Reads straight from the settings singleton on every access. If reading throws, the
            // failure is logged and false is returned, so false can mean either off or unreadable.
            get
            {
                try
                {
                    return CalroraSettings.ForceTestAds;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to get ForceTestAds: {e.Message}");
                    return false;
                }
            }
            // Writes through to the settings. A failed write is only logged, and the caller gets
            // no exception.
            set
            {
                try
                {
                    AMDebug.Log($"Setting Force Test Ads to {value}.");
                    CalroraSettings.ForceTestAds = value;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to set ForceTestAds: {e.Message}");
                }
            }
        }

        /// <summary>
        /// If true, the SDK will try to send your end users consent strings to our ad providers.
        /// </summary>
        public bool SendConsentStrings
        {
            // Same read-through pattern as ForceTestAds: any exception while reading reports
            // false.
            get
            {
                try
                {
                    return CalroraSettings.SendConsentStrings;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to get SendConsentStrings: {e.Message}");
                    return false;
                }
            }
            // Unlike ForceTestAds, the setter does not log the new value; only a failure is
            // logged.
            set
            {
                try
                {
                    CalroraSettings.SendConsentStrings = value;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to set SendConsentStrings: {e.Message}");
                }
            }
        }

        /// <summary>
        /// If true, the SDK will send the Advertising ID of the device to our ad providers.
        /// </summary>
        public bool SendAdvertisingID
        {
            // Falls back to false on any read error, like the other settings properties.
            get
            {
                try
                {
                    return CalroraSettings.SendAdvertisingId;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to get SendAdvertisingID: {e.Message}");
                    return false;
                }
            }
            set
            {
                try
                {
                    CalroraSettings.SendAdvertisingId = value;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to set SendAdvertisingID: {e.Message}");
                }
            }
        }
        
        /// <summary>
        /// If true, the SDK will send the device iOS IDFV and Android Android ID to our ad providers in case Advertising ID is not available.
        /// </summary>
        public bool SendIdfvOrAndroidIdAsAFallback
        {
            // Falls back to false on any read error, like the other settings properties.
            get
            {
                try
                {
                    return CalroraSettings.SendIdfvOrAndroidIdAsAFallback;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to get SendIdfvOrAndroidIdAsAFallback: {e.Message}");
                    return false;
                }
            }
            set
            {
                try
                {
                    CalroraSettings.SendIdfvOrAndroidIdAsAFallback = value;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to set SendIdfvOrAndroidIdAsAFallback: {e.Message}");
                }
            }
        }
        
        /// <summary>
        /// Do not send any type of device ids to our ad providers. This option will override <see cref="SendAdvertisingID"/> and <see cref="SendIdfvOrAndroidIdAsAFallback"/>
        /// and the settings in the Portal. Please select this option only if you are advised to do so by our support team.
        /// </summary>
        public bool DoNotSendAnyDeviceIdsForNonConsentedUsers
        {
            // A read failure reports false here too, which cannot be told apart from the option
            // being off.
            get
            {
                try
                {
                    return CalroraSettings.DoNotSendAnyDeviceIdsForNonConsentedUsers;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to get DoNotSendAnyDeviceIdsForNonConsentedUsers: {e.Message}");
                    return false;
                }
            }
            set
            {
                try
                {
                    CalroraSettings.DoNotSendAnyDeviceIdsForNonConsentedUsers = value;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to set DoNotSendAnyDeviceIdsForNonConsentedUsers: {e.Message}");
                }
            }
        }
        
        /// <summary>
        /// If true, the SDK will only send contextual signals to our ad providers.
        /// </summary>
        public bool OnlySendContextualSignals
        {
            // Same read-through pattern: false on any exception.
            get
            {
                try
                {
                    return CalroraSettings.OnlySendContextualSignals;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to get OnlySendContextualSignals: {e.Message}");
                    return false;
                }
            }
            set
            {
                try
                {
                    CalroraSettings.OnlySendContextualSignals = value;
                }
                catch (System.Exception e)
                {
                    AMDebug.Log($"Failed to set OnlySendContextualSignals: {e.Message}");
                }
            }
        }
        
        /// <summary>
        /// Static delegate that Init forwards its callback to. It must be assigned before Init
        /// runs, otherwise Init reports false. Once called, the hook decides when the callback runs
        /// and with what value.
        /// </summary>
        public static System.Action<System.Action<bool>> InitializationHook { get; set; }
        
        #endregion

        #region Getters and Setters

        private Internal.ICalroraPluginController CalroraPluginController
        {
            get
            {
                // Public methods reach the controller only through this getter. A missing
                // controller therefore surfaces as this exception inside their try blocks and
                // becomes a logged, recorded failure with a fallback result.
                if (calroraPluginController == null)
                {
                    throw new System.NullReferenceException("CalroraPlugin failed to setup, hasn't finished setting up" 
                                                            + " or has been destroyed. If you are using the CalroraPlugin in the Awake() method, you should use the CalroraPlugin in the Start() method instead.");
                }
                return calroraPluginController;
            }
        }

        /// <summary>
        /// Fully qualified because, inside this class, the bare name CalroraSettings resolves to
        /// this property itself. Every access goes back to the settings type's Instance.
        /// </summary>
        private static Internal.ICalroraSettings CalroraSettings => Calrora.CalroraSettings.Instance;

        /// <summary>
        /// Returns the singleton instance for this static reference.
        /// </summary>
        public static ICalroraPlugin Instance
        {
            get
            {
                // `is null` compares the raw reference rather than using Unity's overloaded
                // equality. OnDestroy sets the field to null, so both checks agree once the owner
                // is torn down.
                if (pluginInstance is null)
                { 
                    AMDebug.LogError("CalroraPlugin Instance is not found in the scene or has been destroyed, please ensure that CalroraPlugin prefab is instantiated." 
                                     + " If you are using the CalroraPlugin in the Awake() method, you should use the CalroraPlugin in the Start() method instead.");
                }
                // The error is only logged; callers still receive null and must check for it.
                return pluginInstance;
            }
        }
        
        public static string PluginVersion => "10.2.2";
        
        public System.Action OnInitialized 
        {
            get => callbacks.onInitialized;
            // Assigning after setup has finished runs the new value at once, so a late subscriber
            // still hears about initialization. Because += goes through get and then set, adding a
            // handler after init reruns the whole combined delegate, including earlier handlers.
            set
            {
                callbacks.onInitialized = value;
                if (isInitialized && value != null)
                {
                    value();
                }
            }
        }
        public System.Action<AdPauseReason> OnAdPaused { get => callbacks.onAdPaused; set => callbacks.onAdPaused = value; }
        public System.Action<IAudioAd> OnAdPaid { get => callbacks.onAdPaid; set => callbacks.onAdPaid = value; }
        public System.Action<string> OnAdClicked { get => callbacks.onAdClicked; set => callbacks.onAdClicked = value; }
        public System.Action<string, AdFailureReason> OnAdFailed { get => callbacks.onAdFailed; set => callbacks.onAdFailed = value; }
        public System.Action<AdSequence, AdPlaybackStatus> OnAdPlaybackStatusChanged
        {
            get => callbacks.onAdPlaybackStatusChanged;
            set => callbacks.onAdPlaybackStatusChanged = value;
        }
        
        #endregion
        
        #region Lifecycle Methods

        private void Awake()
        {
            try
            {
                // A duplicate is destroyed before it changes any shared state, and the first
                // instance stays registered.
                if (pluginInstance != null && pluginInstance != this)
                {
                    AMDebug.Log("Detected multiple CalroraPlugin instances in the scene, destroying the newer instance.");
                    Destroy(gameObject);
                    return;
                }

                // Throws when audioSource is missing. The catch below then leaves pluginInstance
                // unset and no controller is built.
                CheckComponentReferences();
                // Banners and the prompt start hidden before any ad can show them.
                HideUiElements();
                SetupDontDestroyOnLoad();
                // Registered only after the reference checks and UI hiding have succeeded.
                pluginInstance = this;

                // The web request factory takes the session repository from the controller type's
                // static state, which is available before any controller object exists. The third
                // argument is passed as null.
                exceptionHandler = new ExceptionHandler(new WebRequestFactory(Internal.CalroraPluginController.SessionRepository),
                    new ApplicationUtility(), null);

                // Setup runs now when auto-initialize is on or when Init has already completed,
                // for example for a component created after init. Otherwise it waits for the
                // init-completed event. With auto-initialize on, the controller can exist before
                // the static flag is set, and public methods still refuse until it is set.
                if (CalroraSettings.AutoInitializePlugin || Internal.CalroraPluginController.Initialized)
                {
                    CompletePluginSetup();
                }
                else
                {
                    Internal.CalroraPluginController.OnInitCompletedSuccesfully += CompletePluginSetup;
                }
            }
            catch (System.Exception e)
            {
                AMDebug.LogError($"There was an error setting up the CalroraPlugin GameObject: {e.Message}");
            }
        }

        private void Update()
        {
            try
            {
                // The null-conditional means frames before setup, or after a failed setup, do
                // nothing. Exceptions are logged and recorded instead of being left unhandled.
                calroraPluginController?.OnUpdate();
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Error caught in CalroraPlugin's update loop: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            try
            {
                // Forwarded and guarded the same way as Update.
                calroraPluginController?.OnApplicationFocus(hasFocus);
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Error caught in CalroraPlugin's application focus routine: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            try
            {
                // Forwarded and guarded the same way as Update.
                calroraPluginController?.OnApplicationPause(pauseStatus);
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Error caught in CalroraPlugin's application pause routine: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        /// <summary>
        /// The controller tears itself down here. A destroyed duplicate never created a controller,
        /// so nothing runs for it, and the instance it found stays.
        /// </summary>
        private void OnDestroy()
        {
            try
            {
                // Unsubscribing is harmless when this component never subscribed. It stops the
                // static event from keeping a reference to, and later calling, a destroyed
                // component.
                Internal.CalroraPluginController.OnInitCompletedSuccesfully -= CompletePluginSetup;
                if (pluginInstance == this)
                {
                    pluginInstance = null;
                }

                calroraPluginController?.OnDestroy();
            }
            catch (System.Exception e)
            {
                AMDebug.LogError($"Failed to teardown CalroraPlugin: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        #endregion

        #region Public Methods
#pragma warning disable 618 // Type or member is obsolete
        /// <summary>
        /// Legacy fixed ad unit id strings that can be passed wherever an adUnitId is expected.
        /// </summary>
        [System.Obsolete("AdUnits is deprecated, please use ad units created in the Developer Dashboard .")]
        public static class AdUnits
        {
            public static readonly string SkippableRectangle = "skippable_300x250";
            public static readonly string SkippableLeaderboard = "skippable_320x50";
            public static readonly string RewardedRectangle = "rewarded_300x250";
            public static readonly string RewardedLeaderboard = "rewarded_320x50";
        }
#pragma warning restore 618 // Type or member is obsolete
        
        /// <summary>
        /// Initializes the Calrora plugin, this method should be called once when the app launches.
        /// </summary>
        public static void Init(System.Action<bool> callback = null)
        {
            try
            {
                // Repeat calls after a successful init report true immediately, without running
                // the hook again.
                if (Internal.CalroraPluginController.Initialized)
                {
                    callback?.Invoke(true);
                    return;
                }
                
                // Without a hook, init cannot start, and the callback gets false.
                if (InitializationHook is null)
                {
                    AMDebug.LogError("Initialization failed: no init hook found. Please ensure that CalroraPluginInitialization.cs exists.");
                    callback?.Invoke(false);
                    return;
                }
                
                // On this path Init does not call the callback itself; the hook decides when and
                // with what value.
                InitializationHook.Invoke(callback);
            }
            catch (System.Exception exception)
            {
                AMDebug.LogError($"Initialization failed due to an error: {exception.Message}");
                // A throw, whether before the hook runs or inside it, is reported to the callback
                // as false.
                callback?.Invoke(false);
            }
        }

        /// <summary>
        /// Is an Ad ready to be played.
        /// It may take some time to determine if an ad is available.
        /// </summary>
        public bool IsAdAvailable(string adUnitId)
        {
            try
            {
                // Checks the static init flag. Setup of this instance is checked separately when
                // CalroraPluginController is accessed.
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                // An inactive GameObject returns false with a logged error, but this case is not
                // passed to the exception handler.
                if (!gameObject.activeInHierarchy)
                {
                    AMDebug.LogError("CalroraPlugin GameObject is not active. The GameObject should be active and enabled" +
                                     " in order for IsAdAvailable to be used.");
                    return false;
                }
                
                // Reaching the controller can still throw if setup never built it; the catch turns
                // that into false.
                return CalroraPluginController.IsAdAvailable(adUnitId);
            }
            catch (System.Exception e)
            {
                AMDebug.LogError($"Failed to acquire ad availability: {e.Message}");
                exceptionHandler.RecordException(e);
                return false;
            }
        }

        public AdEcpm GetAdEcpm(string adUnitId)
        {
            try
            {
                // Unlike IsAdAvailable, there is no active-GameObject check here.
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }
                
                return CalroraPluginController.GetAdEcpm(adUnitId);
            }
            catch (System.Exception e)
            {
                AMDebug.LogError($"Failed to acquire ad cpm: {e.Message}");
                exceptionHandler.RecordException(e);
                // Fallback for any failure, including not being initialized: a value of 0 in
                // "USD". Callers cannot tell this apart from a real zero.
                return new AdEcpm(0, "USD");
            }
        }

        /// <summary>
        /// Request and play an Ad.
        /// Use the <see cref="OnAdPlaybackStatusChanged"/> callback to determine when the ad has started or completed.
        /// <param name="adUnitId">The ad unit id</param>
        /// <param name="moment">Moment when ad will be played, used in reporting.</param>
        /// </summary>
        public void PlayAd(string adUnitId, Moment moment = null)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                if (!gameObject.activeInHierarchy)
                {
                    AMDebug.LogError("CalroraPlugin GameObject is not active. The GameObject should be active and enabled" +
                                     " in order for PlayAd to be used.");
                    return;
                }
                
                // Cached before the controller call, so even if that call throws, later mediation
                // replays use this unit.
                cachedAdUnitId = adUnitId;
                // Any result returned by this call is discarded. Progress is only visible through
                // the callbacks.
                CalroraPluginController.PlayAd(cachedAdUnitId, audioSource, moment);
            }
            catch (System.Exception e)
            {
                AMDebug.LogError($"Failed to request and play an audio ad: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        /// <summary>
        /// Pause the ad that is currently playing.
        /// </summary>
        public void PauseAd(string adUnitId)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                if (!gameObject.activeInHierarchy)
                {
                    AMDebug.LogError("CalroraPlugin GameObject is not active. The GameObject should be active and enabled" +
                                     " in order for PauseAd to be used.");
                    return;
                }
                
                // The adUnitId parameter is not forwarded; the controller call takes no unit.
                CalroraPluginController.PauseAd();
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to pause ad: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }
        
        /// <summary>
        /// Resume a paused ad.
        /// </summary>
        public void ResumeAd(string adUnitId)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                if (!gameObject.activeInHierarchy)
                {
                    AMDebug.LogError("CalroraPlugin GameObject is not active. The GameObject should be active and enabled" +
                                     " in order for ResumeAd to be used.");
                    return;
                }
                
                // As with PauseAd, adUnitId is not used on this path.
                CalroraPluginController.ResumePausedAd();
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to resume paused ad: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        /// <summary>
        /// Skip the ad that is currently playing, only possible for the skippable ad unit.
        /// </summary>
        public void SkipAd(string adUnitId)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                if (!gameObject.activeInHierarchy)
                {
                    AMDebug.LogError("CalroraPlugin GameObject is not active. The GameObject should be active and enabled" +
                                     " in order for SkipAd to be used.");
                    return;
                }
                
                // As with PauseAd, adUnitId is not used on this path.
                CalroraPluginController.SkipAd();
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to skip ad: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        /// <summary>
        /// Stop the ad that is currently playing.
        /// </summary>
        public void StopAd(string adUnitId)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                if (!gameObject.activeInHierarchy)
                {
                    AMDebug.LogError("CalroraPlugin GameObject is not active. The GameObject should be active and enabled" +
                                     " in order for StopAd to be used.");
                    return;
                }
                
                // As with PauseAd, adUnitId is not used on this path.
                CalroraPluginController.StopAd();
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to stop ad: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        public AdStatus GetAdStatus(string adUnitId)
        {
            try
            {
                // There is no active-GameObject check and nothing is logged on failure. Errors are
                // only recorded, and the status falls back to AdStatus.Idle, so Idle also covers
                // the not-initialized case.
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }
                
                return CalroraPluginController.GetAdStatus(adUnitId);
            }
            catch (System.Exception e)
            {
                exceptionHandler.RecordException(e);
                return AdStatus.Idle;
            }
        }

        /// <summary>
        /// In case you use your own custom login system, you can place the id in here.
        /// Set the id of the logged in user, this does not need to be shown as a logged in user, but rather any means
        /// of giving you, the developer an identifier that can be tied to you user. One way would be to
        /// SHA-1 hash your user email and use the first 128bits of the result.
        /// </summary>
        public void SetCustomUser(string type, string id)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                // Both strings are forwarded unchanged. A failure is logged with the type and id,
                // then recorded.
                CalroraPluginController.SetCustomUser(type, id);
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to set Custom User id {id} for {type}: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        /// <summary>
        /// To send additional custom timing properties. These properties will be sent with all events.
        /// For example, if you want to add a GameTime property, then key value GameTime is sent with
        /// all events.For any additional properties, please come to Calrora. We are
        /// constantly adding new reporting options so please ask Calrora if have any requests.
        /// </summary>
        /// <param name="key">key for timing property being sent</param>
        /// <param name="value">value for timing property being sent</param>
        public void AddCustomAttribute(string key, string value)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                // Custom attribute failures are only logged and never recorded by the exception
                // handler, unlike the playback methods.
                CalroraPluginController.RequestCustomAttributeAddition(key, value);
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to add custom attribute for {key}: {e.Message}");
            }
        }
        
        public void AddCustomAttribute(string key, float value)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                // Invariant culture keeps the decimal point fixed: 1.5f becomes "1.5" even where
                // the device locale would write "1,5".
                CalroraPluginController.RequestCustomAttributeAddition(key, 
                    value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to add custom attribute for {key}: {e.Message}");
            }
        }

        public void AddCustomAttribute(string key, bool value)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                // bool.ToString yields the capitalized strings "True" or "False", so one of those
                // two is stored.
                CalroraPluginController.RequestCustomAttributeAddition(key, value.ToString());
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to add custom attribute for {key}: {e.Message}");
            }
        }

        /// <summary>
        /// Removes the Custom Attribute with the given key.
        /// </summary>
        public void RemoveCustomAttribute(string key)
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                // The key is forwarded as given, so an unknown key is the controller's concern.
                CalroraPluginController.RequestCustomAttributeRemoval(key);
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to remove custom attribute for {key}: {e.Message}");
            }
        }

        /// <summary>
        /// Removes all Custom Attributes.
        /// </summary>
        public void RemoveAllCustomAttributes()
        {
            try
            {
                if (!Internal.CalroraPluginController.Initialized)
                {
                    throw new System.Exception(calroraNotInitializedErrorMessage);
                }

                // Clears every attribute in one request; a failure is only logged.
                CalroraPluginController.RequestAllCustomAttributesRemoval();
            }
            catch (System.Exception e)
            {
                AMDebug.Log($"Failed to remove all custom attributes: {e.Message}");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// SetupCalroraPlugin catches its own errors, so the flag is set and OnInitialized fires
        /// even when no controller was created.
        /// </summary>
        private void CompletePluginSetup()
        {
            SetupCalroraPlugin();
            
            // Set after the setup attempt, so OnInitialized assignments from this point on fire
            // immediately.
            isInitialized = true;
            // Fires whatever was assigned while setup was still pending.
            callbacks.onInitialized?.Invoke();
        }

        private void SetupCalroraPlugin()
        {
            try
            {
                // A failure leaves calroraPluginController null, so later public calls fail
                // through the controller property's exception.
                CreateCalroraPluginController();
            }
            catch (System.Exception e)
            {
                AMDebug.LogError($"Failed to setup CalroraPlugin: {e.Message}");
                exceptionHandler.RecordException(e);
            }
        }

        private void CheckComponentReferences()
        {
            // audioSource is mandatory and aborts Awake through this exception. `!unmutePrompt`
            // uses Unity's object truthiness, so an unassigned or destroyed prompt counts as
            // missing and only warns.
            if(audioSource == null)
            {
                throw new System.NullReferenceException("audioSource reference is null.");
            }

            if (!unmutePrompt)
            {
                AMDebug.LogWarning("unmutePrompt reference is null.");
            }
        }

        private void CreateCalroraPluginController()
        {
            // Keeps one controller per component even if setup is requested again.
            if (calroraPluginController != null)
            {
                return;
            }

            // The controller receives this component, the exception handler, the settings, the
            // same callbacks object the On... properties write to, the three UI elements bundled
            // in UiElements, and MediationAdapterAdRequestAndPlay as a replay delegate.
            calroraPluginController = new Internal.CalroraPluginController(this, exceptionHandler, CalroraSettings,
                callbacks, new Internal.UiElements
                {
                    mediumRectangleBanner = mediumRectangleBanner,
                    mobileLeaderboardBanner = mobileLeaderboardBanner,
                    unmutePrompt = unmutePrompt
                }, MediationAdapterAdRequestAndPlay);
        }

        private void HideUiElements()
        {
            // Banners are called directly and the prompt only when present, matching
            // CheckComponentReferences, which treats only the prompt as optional.
            mediumRectangleBanner.Hide();
            mobileLeaderboardBanner.Hide();
            if (unmutePrompt)
            {
                unmutePrompt.Hide();
            }
        }
        
         /// <summary>
         /// Replays the ad unit from the last PlayAd call, using the current audio source and no
         /// Moment. Before any PlayAd there is no unit, and no request is created.
         /// </summary>
         private bool MediationAdapterAdRequestAndPlay()
         {
             return cachedAdUnitId != null && CalroraPluginController.PlayAd(cachedAdUnitId, audioSource);
         }
         
        private void SetupDontDestroyOnLoad()
        {
            if (dontDestroyOnLoad)
            {
                // Unity applies this to the component's GameObject, which has to be a root object
                // for it to take effect. The object then survives scene loads, so pluginInstance
                // is not cleared by a scene change.
                DontDestroyOnLoad(this);
            }
        }

        #endregion
    }
}
