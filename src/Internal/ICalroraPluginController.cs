using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;
using UnityEngine;

namespace Calrora.Internal
{
    /// Interface for plugin's pluginImplementation controller class.
    internal interface ICalroraPluginController
    {
        bool IsAdAvailable(string adUnitId);

        AdEcpm GetAdEcpm(string adUnitId);

        /// <summary>
        /// Unlike ICalroraPlugin.PlayAd, this returns a bool and takes the AudioSource explicitly.
        /// </summary>
        bool PlayAd(string adUnitId, AudioSource audioSource, Moment moment = null);
        void SetCustomUser(string type, string id);
        void RequestCustomAttributeAddition(string key, string value);
        void RequestCustomAttributeRemoval(string key);
        void RequestAllCustomAttributesRemoval();
        /// <summary>
        /// Pause, resume, skip and stop take no unit id here, unlike the public ICalroraPlugin
        /// methods.
        /// </summary>
        void PauseAd();
        void ResumePausedAd();
        void SkipAd();
        void StopAd();
        AdStatus GetAdStatus(string unitId);
        void OnUpdate();
        void OnApplicationFocus(bool hasFocus);
        void OnApplicationPause(bool pauseState);
        void OnDestroy();
    }
}
