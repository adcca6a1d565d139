namespace Calrora
{
    /// This enum is used to represent the reason under which the ad was paused.
    public enum AdPauseReason
    {
        /// Represents situation when ad was paused due to volume level being too low.
        PhoneVolumeLowered,
        /// Represents situation when ad was paused due to mute mode being enabled.
        PhoneMuted,
        /// Represents situation when ad was paused by calling the PauseAd method.
        PauseMethodCalled, 
        /// Represents situation when ad was paused due to app entering background.
        AppInBackground
    }  
}
