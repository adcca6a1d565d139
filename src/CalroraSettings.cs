/*
 * Holds the plugin's settings as a Unity asset and hands out one shared copy. The Instance getter
 * loads the asset from Resources the first time it is asked and caches it; every later call
 * returns the cached object. The privacy setters change each other's flags so that contextual-only
 * mode, advertising ID, the fallback ID and the non-consented option never contradict each other
 * after a setter runs.
 */
using System;
using Calrora;
using Calrora.Internal;
using Calrora.Internal.Utility;
using UnityEngine;


namespace Calrora
{
    [Serializable]
    public class CalroraSettings : ScriptableObject, ICalroraSettings
    {
        /// <summary>
        /// Folder, relative to any Resources folder, that Instance searches with Resources.LoadAll;
        /// the asset must sit there to be found.
        /// </summary>
        public const string Path = "Settings/";
        [SerializeField]
        private bool forceTestAds = false;
        [SerializeField]
        private bool useLocation = false;
        [SerializeField]
        private bool sendConsentStrings = true;
        [SerializeField]
        private bool sendAdvertisingId = true;
        [SerializeField]
        private bool sendIdfvOrAndroidIdAsAFallback = false;
        [SerializeField]
        private bool doNotSendAnyDeviceIdsForNonConsentedUsers = false;
        [SerializeField]
        private bool onlySendContextualSignals = false;
        [SerializeField]
        private string apiKey = null;
        /// <summary>
        /// Still serialized so existing assets keep their stored value; read and written only
        /// through ConsentFrameworkVersion, which logs a warning each time.
        /// </summary>
        [SerializeField][Obsolete("consentFramework has been deprecated and will be removed in a future release.")]
        private ConsentFramework consentFramework = ConsentFramework.IabConsentFramework20;
        [SerializeField]
        private bool autoInitializePlugin = true;
        [SerializeField]
        private bool muteOtherAudioSources = false;
        [SerializeField]
        private bool productionBuildCheck = true;
        [SerializeField]
        private LoggingMode loggingMode = LoggingMode.AllLogs;
        [SerializeField]
        private FileLoggingMode fileLoggingMode = FileLoggingMode.Disabled;
        /// <summary>
        /// Cache filled on the first successful lookup; it stays null after a failed one, so the
        /// next Instance access searches the Resources folder again.
        /// </summary>
        private static ICalroraSettings instance;

        public static ICalroraSettings Instance
        {
            get
            {
                if (instance != null)
                    return instance;
                
                // Loads every CalroraSettings asset under Path; when more than one exists, the
                // first element of the returned array is used after a warning, so which asset wins
                // depends on the order Resources returns.
                CalroraSettings[] foundSettings = Resources.LoadAll<CalroraSettings>(Path);
                if (foundSettings == null || foundSettings.Length == 0)
                {
                    Debug.LogError("<b>[Calrora]</b> Failed to find CalroraSettings ScriptableObject.");
                    // Callers get null here and must handle a missing asset.
                    return null;
                }

                if (foundSettings.Length > 1)
                {
                    Debug.LogWarning("<b>[Calrora]</b> Found multiple CalroraSettings Scriptable Objects.");
                }

                instance = foundSettings[0];
                return instance;
            }
        }

        public bool ForceTestAds
        {
            get { return forceTestAds; }
            set { forceTestAds = value; }
        }

        /// <summary>
        /// Enabling location switches off contextual-only mode, since that mode excludes location;
        /// disabling it changes nothing else.
        /// </summary>
        public bool UseLocation
        {
            get { return useLocation; }
            set
            {
                useLocation = value;
                if (value)
                {
                    onlySendContextualSignals = false;
                }
            }
        }

        public string ApiKey
        {
            get { return apiKey; }
            set { apiKey = value; }
        }

        public bool SendConsentStrings
        {
            get { return sendConsentStrings; }
            set { sendConsentStrings = value; }
        }

        /// <summary>
        /// True turns off contextual-only mode; false also clears the fallback flag and the
        /// non-consented flag, whose own setters force the advertising ID on. These setters write
        /// backing fields directly, so one setter never triggers another's side effects, and values
        /// edited in the Unity Inspector bypass these rules.
        /// </summary>
        public bool SendAdvertisingId
        {
            get { return sendAdvertisingId; }
            set
            {
                sendAdvertisingId = value;
                if (value)
                {
                    onlySendContextualSignals = false;
                }
                else
                {
                    sendIdfvOrAndroidIdAsAFallback = false;
                    doNotSendAnyDeviceIdsForNonConsentedUsers = false;
                }
            }
        }

        /// <summary>
        /// Enabling the fallback forces the advertising ID on and clears the non-consented flag,
        /// the two being mutually exclusive; e.g. setting true on a contextual-only configuration
        /// leaves sendAdvertisingId true and onlySendContextualSignals false.
        /// </summary>
        public bool SendIdfvOrAndroidIdAsAFallback
        {
            get { return sendIdfvOrAndroidIdAsAFallback; }
            set
            {
                sendIdfvOrAndroidIdAsAFallback = value;
                if (value)
                {
                    sendAdvertisingId = true;
                    onlySendContextualSignals = false;
                    doNotSendAnyDeviceIdsForNonConsentedUsers = false;
                }
            }
        }

        /// <summary>
        /// Mirror of the fallback setter: enabling forces the advertising ID on and clears both
        /// contextual-only mode and the fallback flag.
        /// </summary>
        public bool DoNotSendAnyDeviceIdsForNonConsentedUsers
        {
            get { return doNotSendAnyDeviceIdsForNonConsentedUsers; }
            set
            {
                doNotSendAnyDeviceIdsForNonConsentedUsers = value;
                if (value)
                {
                    sendAdvertisingId = true;
                    onlySendContextualSignals = false;
                    sendIdfvOrAndroidIdAsAFallback = false;
                }
            }
        }

        /// <summary>
        /// Enabling contextual-only mode clears location and every device-ID flag; setting it back
        /// to false does not restore them.
        /// </summary>
        public bool OnlySendContextualSignals
        {
            get { return onlySendContextualSignals; }
            set
            {
                onlySendContextualSignals = value;
                if (value)
                {
                    useLocation = false;
                    sendAdvertisingId = false;
                    sendIdfvOrAndroidIdAsAFallback = false;
                    doNotSendAnyDeviceIdsForNonConsentedUsers = false;
                }
            }
        }

        /// <summary>
        /// Every get and set logs a deprecation warning, so avoid reading it in per-frame code.
        /// </summary>
        [Obsolete("ConsentFrameworkVersion has been deprecated and will be removed in a future release.")]
        public ConsentFramework ConsentFrameworkVersion
        {
            get
            {
                AMDebug.LogWarning("ConsentFrameworkVersion has been deprecated and will be removed in a future release.");
                return consentFramework;
            }
            set
            {
                AMDebug.LogWarning("ConsentFrameworkVersion has been deprecated and will be removed in a future release.");
                consentFramework = value;
            }
        }

        public bool AutoInitializePlugin
        {
            get { return autoInitializePlugin; }
            set { autoInitializePlugin = value; }
        }

        public LoggingMode LoggingMode
        {
            get { return loggingMode; }
            set { loggingMode = value; }
        }

        /// <summary>
        /// Like ConsentFrameworkVersion, each access logs a warning.
        /// </summary>
        [Obsolete("FileLoggingMode has been deprecated and will be removed in a future release.")]
        public FileLoggingMode FileLoggingMode
        {
            get
            {
                AMDebug.LogWarning("FileLoggingMode has been deprecated and will be removed in a future release.");
                return fileLoggingMode;
            }
            set
            {
                AMDebug.LogWarning("FileLoggingMode has been deprecated and will be removed in a future release.");
                fileLoggingMode = value;
            }
        }

        public bool MuteOtherAudioSources
        {
            get { return muteOtherAudioSources; }
            set { muteOtherAudioSources = value; }
        }

        /// <summary>
        /// Exposes the serialized productionBuildCheck field under a different name; renaming the
        /// field would lose the values stored in existing assets.
        /// </summary>
        public bool CheckTestServer
        {
            get { return productionBuildCheck; }
            set { productionBuildCheck = value; }
        }
    }
}
