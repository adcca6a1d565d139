using UnityEngine;

namespace Calrora
{
    /// <summary>
    /// This enum is used to represent the size of the companion banner.
    /// </summary>
    public enum BannerSize
    {
        /// <summary>
        /// The inspector shows these labels, but serialized data stores the index, so keep the
        /// order.
        /// </summary>
        [InspectorName("Medium Rectangle (300x250)")]
        MediumRectangle,
        [InspectorName("Mobile Leaderboard (320x50)")]
        MobileLeaderboard
    }
}
