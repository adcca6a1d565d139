/*
 * Groups an ad's player feature settings and flattens them into plain values for IAdFeaturesDto.
 * Each property reads straight through to one nested DTO, so the time-based values come out
 * already converted to milliseconds.
 */
using System;
using Calrora.Internal.Utility;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{

    [Serializable]
    public class AdFeaturesDto : IAdFeaturesDto
    {
        public AdFeaturesProgressBarDto progressbar;
        public AdFeaturesCountdownDto countdown;
        public AdFeaturesSkipDto skip;
        public AdFeaturesMuteDto mute;
        public AdFeaturesPlaybackDto playback;

        /// <summary>
        /// Each getter dereferences its nested object without a null check, so reading a feature
        /// whose object was never filled throws a NullReferenceException.
        /// </summary>
        public long ProgressBarDuration { 
            get {
                return progressbar.Duration;
            } 
        }
        public long ProgressBarInitialValue { 
            get {
                return progressbar.InitialValue;
            } 
        }
        public long CountdownInitialValue { 
            get {
                return countdown.InitialValue;
            } 
        }
        
        public long SkipDelay { 
            get {
                return skip.Delay;
            } 
        }
        public long MuteDelay { 
            get {
                return mute.Delay;
            } 
        }

        /// <summary>
        /// Returned as the raw float from the playback object, with no unit conversion, unlike the
        /// time-based properties above.
        /// </summary>
        public float PlaybackVolumeThreshold { 
            get {
                return playback.volume_threshold;
            } 
        }
        
    }
}
