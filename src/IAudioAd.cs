namespace Calrora
{
    /// This interface represents the ad that will be played.
    public interface IAudioAd
    {
        /// Represents id of the ad.
        string Id { get; }
        
        /// Represents eCPM of the ad.
        float Ecpm { get; }
        
        /// Represents unit id of the ad.
        string AdUnitId { get;  }
    }
}
