/*
 * Stores session configuration in Unity PlayerPrefs under fixed "Calrora_" keys and reads it back
 * as typed values. Reads return null when a key is missing, empty or invalid. Ad units, mime types
 * and headers are stored as JSON strings and deserialized when read. On construction, the stored
 * SDK version is compared with the current one. If the version manager reports a major or minor
 * change, the session keys are deleted and the new version is recorded. Writing an empty or null
 * string deletes its key instead of storing it.
 */
using System.Collections.Generic;
using Calrora.Internal.Dtos;
using JetBrains.Annotations;
using UnityEngine;

namespace Calrora.Internal.Utility
{ 
    //https://docs.unity3d.com/ScriptReference/PlayerPrefs.html
    public class PlayerPrefsUtility : IPlayerPrefsUtility
    {
        private const string CalroraSDKVersionKey = "Calrora_SDK_Version";
        private const string KeyRequestTimeout = "Calrora_RequestTimeout";
        private const string KeyAdUnits = "Calrora_AdUnits";
        private const string KeyErrorUrl = "Calrora_ErrorUrl";
        private const string KeyNonTrackingServerUrl = "Calrora_NonTrackingServerUrl";
        private const string KeyTrackingServerUrl = "Calrora_TrackingServerUrl";
        private const string KeyReportAdUrl = "Calrora_ReportAdUrl";
        private const string KeyMimeTypes = "Calrora_MimeTypes";
        private const string KeyRaiseVolumeNoticeText = "Calrora_RaiseVolumeNoticeText";
        private const string KeyUnmuteNoticeText = "Calrora_UnmuteNoticeText";
        private const string KeyRaiseVolumeButtonText = "Calrora_RaiseVolumeButtonText";
        private const string KeyCloseAdButtonText = "Calrora_CloseAdButtonText";
        private const string KeyDisableAudio = "Calrora_DisableAudio";
        private const string KeyOmImpressionDelay = "Calrora_OmImpressionDelay";
        private const string KeyHeaders = "Calrora_Headers";
        private const string KeyCountryCode = "Calrora_CountryCode";
        private readonly IVersionManager _versionManager;
 
        public PlayerPrefsUtility(IVersionManager versionManager) {
            _versionManager = versionManager;
            // Runs before any getter can be called, so reads from this instance already reflect
            // the version cleanup.
            ClearObsoletePrefsIfNeeded();
        }
        
        public int? GetRequestTimeout()
        {
            return ReadIntValue(KeyRequestTimeout);
        }

        public SessionAdUnitDto[] GetAdUnits() {            
            var adUnitsString = ReadStringValue(KeyAdUnits);
            // Null when no ad units JSON is stored.
            return string.IsNullOrEmpty(adUnitsString) ? null : CalroraJsonUtility.FromJsonArray<SessionAdUnitDto>(adUnitsString);
        }
        
        public string GetErrorUrl()
        {
            return ReadStringValue(KeyErrorUrl);
        }

        public string GetNonTrackingServerUrl()
        {
            return ReadStringValue(KeyNonTrackingServerUrl);
        }
        
        public string GetTrackingServerUrl()
        {
            return ReadStringValue(KeyTrackingServerUrl);
        }
        
        public string GetReportAdUrl()
        {
            return ReadStringValue(KeyReportAdUrl);
        }
        
        public MimeTypesDto GetMimeTypes()
        {
            var mimeTypesDtoString = ReadStringValue(KeyMimeTypes);
            return string.IsNullOrEmpty(mimeTypesDtoString) ? null : CalroraJsonUtility.FromJson<MimeTypesDto>(mimeTypesDtoString);
        }

        /// <summary>
        /// Always returns a UiLabels object; any label that is not stored is passed as null.
        /// </summary>
        public UiLabels GetUiLabels()
        {
            return new UiLabels(new LabelsDto
            {
                raise_volume_notice = ReadStringValue(KeyRaiseVolumeNoticeText),
                unmute_notice = ReadStringValue(KeyUnmuteNoticeText),
                raise_volume_button = ReadStringValue(KeyRaiseVolumeButtonText),
                close_ad_button = ReadStringValue(KeyCloseAdButtonText)
            });
        }
        
        public bool? GetDisableAudioMixer()
        {
            return ReadBoolValue(KeyDisableAudio);
        }
        
        public int? GetOmImpressionDelay()
        {
            return ReadIntValue(KeyOmImpressionDelay);
        }

        public Dictionary<string, string> GetHeaders() {
            var headersJson = ReadStringValue(KeyHeaders);
            return string.IsNullOrEmpty(headersJson) ? null : CalroraJsonUtility.GetDictionaryFromJson(headersJson);
        }

        // PlayerPrefs use preload repository values method
        [CanBeNull]
        public string ReadStringValue(string key) {
            // A stored empty string counts as missing, so callers only need to check for null.
            if (!KeyIsValid(key) || !PlayerPrefs.HasKey(key)) {
                return null;
            }

            var value = PlayerPrefs.GetString(key);
            
            if (string.IsNullOrEmpty(value)) {
                return null;
            }

            return value;
        }

        public int? ReadIntValue(string key)
        {
            // HasKey is needed because PlayerPrefs.GetInt returns 0 for a missing key, which could
            // not be told apart from a stored 0.
            return !KeyIsValid(key) || !PlayerPrefs.HasKey(key) ? null : PlayerPrefs.GetInt(key);
        }

        private bool? ReadBoolValue(string key)
        {
            // Stored values other than 0 or 1 read back as null.
            return !KeyIsValid(key) || !PlayerPrefs.HasKey(key) ? null : ToBool(PlayerPrefs.GetInt(key));
        }

        public void WriteStringValue(string key, string value)
        {
            if (!KeyIsValid(key))
            {
                return;
            }

            // Writing null or empty is how string keys are cleared, as ClearAllSessionPrefs does.
            if (string.IsNullOrEmpty(value))
            {
                PlayerPrefs.DeleteKey(key);
            }
            else
            {
                PlayerPrefs.SetString(key, value);    
            }
        }

        private void WriteIntValue(string key, int value)
        {
            if (!KeyIsValid(key))
            {
                return;    
            }
            
            PlayerPrefs.SetInt(key, value);
        }

        private void WriteBoolValue(string key, bool value)
        {
            if (!KeyIsValid(key))
            {
                return;
            }
            
            // Stored as 1 or 0, the two values ToBool maps back.
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }
        
        /// <summary>
        /// Headers, UI labels and ad units are written only when present, so a null leaves the
        /// earlier stored value in place. Plain string values are always written, so a null string
        /// deletes its key. Int and bool values are always overwritten.
        /// </summary>
        public void WriteSessionConfiguration(ISessionConfiguration sessionConfiguration)
        {
            WriteStringValue(KeyErrorUrl, sessionConfiguration.ErrorUrl);

            if (sessionConfiguration.Headers != null)
            {
                WriteStringValue(KeyHeaders, CalroraJsonUtility.DictionaryToJson(sessionConfiguration.Headers));  
            }
            
            WriteIntValue(KeyRequestTimeout, sessionConfiguration.RequestTimeout);
            WriteStringValue(KeyNonTrackingServerUrl, sessionConfiguration.NonTrackingServerUrl);
            WriteStringValue(KeyTrackingServerUrl, sessionConfiguration.TrackingServerUrl);
            WriteStringValue(KeyReportAdUrl, sessionConfiguration.ReportAdUrl);

            if (sessionConfiguration.UiLabels != null) {
                WriteStringValue(KeyRaiseVolumeNoticeText, sessionConfiguration.UiLabels.RaiseVolumeNoticeText);
                WriteStringValue(KeyUnmuteNoticeText, sessionConfiguration.UiLabels.UnmuteNoticeText);
                WriteStringValue(KeyRaiseVolumeButtonText, sessionConfiguration.UiLabels.RaiseVolumeButtonText);
                WriteStringValue(KeyCloseAdButtonText, sessionConfiguration.UiLabels.CloseAdButtonText);    
            }

            WriteBoolValue(KeyDisableAudio, sessionConfiguration.DisableMixer);
            WriteIntValue(KeyOmImpressionDelay, sessionConfiguration.OmImpressionDelay);

            if (sessionConfiguration.AdUnits != null) {
                WriteStringValue(KeyAdUnits, CalroraJsonUtility.ToJson(sessionConfiguration.AdUnits));    
            }
        }

        private void ClearObsoletePrefsIfNeeded()
        {
            // On a first run no version is stored, and null is passed to the version manager.
            var currentSdkVersion = ReadStringValue(CalroraSDKVersionKey);
            const string newVersion = Constants.Sdk.Version;
            
            if (!_versionManager.HasMajorOrMinorVersionChanged(currentSdkVersion, newVersion))
                return;

            // The version key is not in ClearAllSessionPrefs, so it survives the clear and is then
            // overwritten with the current version.
            ClearAllSessionPrefs();
            WriteStringValue(CalroraSDKVersionKey, newVersion);
        }
        
        /// <summary>
        /// String keys are cleared through WriteStringValue(null), which deletes them; int and bool
        /// keys are deleted directly. Save then writes the removals to storage.
        /// </summary>
        private void ClearAllSessionPrefs() {
            WriteStringValue(KeyErrorUrl, null);
            WriteStringValue(KeyHeaders, null);
            WriteStringValue(KeyTrackingServerUrl, null);
            WriteStringValue(KeyNonTrackingServerUrl, null);
            WriteStringValue(KeyReportAdUrl, null);
            WriteStringValue(KeyMimeTypes, null);
            WriteStringValue(KeyRaiseVolumeNoticeText, null);
            WriteStringValue(KeyUnmuteNoticeText, null);
            WriteStringValue(KeyRaiseVolumeButtonText, null);
            WriteStringValue(KeyCloseAdButtonText, null);
            WriteStringValue(KeyAdUnits, null);
            PlayerPrefs.DeleteKey(KeyRequestTimeout);
            PlayerPrefs.DeleteKey(KeyCountryCode);
            PlayerPrefs.DeleteKey(KeyDisableAudio);
            PlayerPrefs.DeleteKey(KeyOmImpressionDelay);
            PlayerPrefs.Save();
        }

        private bool? ToBool(int? value)
        {
            return value switch
            {
                0 => false,
                1 => true,
                _ => null
            };
        }

        /// <summary>
        /// Null or empty keys log a warning and make the calling read or write do nothing.
        /// </summary>
        private static bool KeyIsValid(string key)
        {
            if (!string.IsNullOrEmpty(key)) {
                return true;
            }
            
            AMDebug.LogWarning("Can't read/write PlayerPrefs as key is null or empty.");
            return false;
        }
    }
}
