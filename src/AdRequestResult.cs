using System;

namespace Calrora
{
    /// <summary>
    /// Represents the result of ad request.
    /// </summary>
    public enum AdRequestResult
    {
        /// <summary>
        /// Request has finished playing ad.
        /// </summary>
        Finished = 1,
        
        /// <summary>
        /// Request has failed, because there was no ad available.
        /// </summary>
        NoAdAvailable = 2,

        /// <summary>
        /// Request has failed, because skippable ads volume was below threshold (configurable via Calrora's dedicated web portal)
        /// </summary>
        [Obsolete("The SkippableRequestBelowVolumeThreshold has been deprecated and will be removed in a future release, use SkippableRequestVolumeNotAudible instead.")]
        SkippableRequestBelowVolumeThreshold = 3,
        
        /// <summary>
        /// Request has failed, because skippable ads volume was too low (below 0.01)
        /// </summary>
        SkippableRequestVolumeNotAudible = 3,
        
        /// <summary>
        /// Request has failed, because of one of the reasons.
        /// If optional error message and error code are provided, use them for troubleshooting.
        /// </summary>
        Failed = 4,

        /// <summary>
        /// Request has failed, because of frequency capping
        /// </summary>
        FrequencyCapReached = 5,
    }
}
