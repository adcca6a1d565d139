using System;
using UnityEngine;

namespace Calrora
{
    /// <summary>
    /// This interface represents the main plugin class.
    /// </summary>
    public interface ICalroraPlugin
    {
        /// <summary>
        /// This value tells if only test ads should be served. Needs to be set before plugin initialization. Default value is set in CalroraSettings.
        /// </summary>
        bool ForceTestAds { get; set; }

        /// This value tells if consent string should be sent to Calrora server when requesting ads. This value has no effect when IAB's consent framework is used. Default value is set in CalroraSettings.
        bool SendConsentStrings { get; set; }

        /// This value tells if advertising ID should be sent to Calrora server when requesting ads. IAB's consent signals are respected when this value is set to true. Default value is set in CalroraSettings.
        bool SendAdvertisingID { get; set; }

        /// This value tells if IDFV/Android ID should be sent to Calrora server when requesting ads as a valid fallback if native Advertising ID is not available. IAB's consent signals are respected when this value is set to true. Default value is set in CalroraSettings.
        bool SendIdfvOrAndroidIdAsAFallback { get; set; }
        
        /// This value tells (when used in tandem with `sendThisRequestAsNonPersonalized`) if bid requests should never have any device ids set in the 'Device' object, if consent wasn't given. Default value is set in CalroraSettings.
        bool DoNotSendAnyDeviceIdsForNonConsentedUsers { get; set; }
        
        /// This value tels the SDK to exclude any IDs by default. When serving ads, the SDK will instead rely on contextual signals as well as the player's age and gender.
        bool OnlySendContextualSignals { get; set; }
        
        /// Delegate that is triggered once SDK is ready to serve ads.
        Action OnInitialized { get; set; }
        
        /// Delegate that is triggered when the ad has been paused due to different reason.
        Action<AdPauseReason> OnAdPaused { get; set; }
        
        /// Delegate that is triggered when the ad has been sucessfully loaded, that was previously requested using CalroraPlugin.PlayAd();
        Action<IAudioAd> OnAdPaid { get; set; }
        
        /// <summary>
        /// Delegate that is triggered when the ad has been clicked.
        /// <param>string represents ad unit ID of shown ad.</param>
        /// </summary>
        Action<string> OnAdClicked { get; set; }
        
        /// <summary>
        /// Delegate that is triggered if ad request has failed to execute properly.
        /// <param>string list represents ad unit ID of shown ad.</param>
        /// <param>AdFailureReason list represents the reason of failure.</param>
        /// </summary>
        Action<string, AdFailureReason> OnAdFailed { get; set; }

        /// <summary>
        /// Delegate that is triggered on ad's playback status change.
        /// <param name="adSequence">The AdSequence object containing information about current ad sequence.</param> 
        /// <param name="adPlaybackStatus"></param> Current playback status.
        /// </summary>
        Action<AdSequence , AdPlaybackStatus> OnAdPlaybackStatusChanged { get; set; }
        
        /// <summary>
        /// Checks if ad is available to serve. 
        /// </summary>
        /// <param string name="adUnitId"></param> Id of ad unit for request that was made
        /// <returns>true if ad is available, otherwise returns false.</returns>
        bool IsAdAvailable(string adUnitId);
        
        /// <summary>
        /// Gets the eCPM of the ad request made 
        /// </summary>
        /// <param string name="adUnitId"></param> Id of ad unit for request that was made
        /// <returns>ECPM value.</returns>
        AdEcpm GetAdEcpm(string adUnitId);
        
        /// <summary>
        /// Starts ad request.
        /// </summary>
        /// <param string name="adUnitId">Id of ad unit related to the publisher's account.</param>
        /// <param name="moment">The moment this ad shows at. Example of it would be a certain achievement / milestone in the game. If you don't specify anything, "Standard" would be used</param>
        void PlayAd(string adUnitId, Moment moment = null);

        /// <summary>
        /// Pauses currently playing ad.
        /// </summary>
        /// <param string name="adUnitId">Id of ad unit related to the publisher's account.</param>
        void PauseAd(string adUnitId);
        
        /// <summary>
        /// Resumes paused ad. Does not check if ad is in fact paused.
        /// </summary>
        /// <param string name="adUnitId">Id of ad unit related to the publisher's account.</param>
        void ResumeAd(string adUnitId);
        
        /// <summary>
        /// Skips currently playing ad. Will do nothing if ad is not skippable.
        /// </summary>
        /// <param string name="adUnitId">Id of ad unit related to the publisher's account.</param>
        void SkipAd(string adUnitId);
        
        /// <summary>
        /// Completely stops paused or playing ad.
        /// </summary>
        /// <param string name="adUnitId">Id of ad unit related to the publisher's account.</param>
        void StopAd(string adUnitId);
        
        /// <summary>
        /// Returns ad status.
        /// </summary>
        /// <returns>Current ad status.</returns>
        AdStatus GetAdStatus(string adUnitId);
        
        /// <summary>
        /// Set custom user type and id. Can only be set before initialization and not after.
        /// </summary>
        /// <param string name="type">User type.</param>
        /// <param string name="id">User id.</param>
        void SetCustomUser(string type, string id);
        
        /// <summary>
        /// Adds custom attribute that will be sent as part of ad request. Can only be set before initialization and not after.
        /// </summary>
        /// <param string name="key">Attribute key.</param>
        /// <param string name="value">Attribute value.</param>
        void AddCustomAttribute(string key, string value);
        
        /// <summary>
        /// Adds custom attribute that will be sent as part of ad request. Can only be set before initialization and not after.
        /// </summary>
        /// <param string name="key">Attribute key.</param>
        /// <param string name="value">Attribute value</param>
        void AddCustomAttribute(string key, float value);
        
        /// <summary>
        /// Adds custom attribute that will be sent as part of ad request. Can only be set before initialization and not after.
        /// </summary>
        /// <param string name="key">Attribute key.</param>
        /// <param string name="value">Attribute value</param>
        void AddCustomAttribute(string key, bool value);
        
        /// <summary>
        /// Removes custom attribute with given key. Can only be set before initialization and not after.
        /// </summary>
        /// <param string name="key">Attribute key to remove.</param>
        void RemoveCustomAttribute(string key);
        
        /// <summary>
        /// Removes all custom attributes. Can only be set before initialization and not after.
        /// </summary>
        void RemoveAllCustomAttributes();
    }
}
