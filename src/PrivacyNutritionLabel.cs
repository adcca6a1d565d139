namespace Calrora
{
    /// This enum is used to represent the Apple's Privacy Details values, that need to be set in Apple's App Store Connect dashboard.
    public enum PrivacyNutritionLabel
    {
        /// This value tells Calrora that the app collects device id when serving ads.
        DeviceId = 0,
        /// This value tells Calrora that the app collects user's precise location data when serving ads.
        PreciseLocation = 1,
    }
}
