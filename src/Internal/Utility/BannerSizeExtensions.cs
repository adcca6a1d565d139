/*
 * Converts between the BannerSize enum and pixel dimensions, with 300x250 as the fallback in both
 * directions. ToVector2Int gives 320x50 for MobileLeaderboard and 300x250 for any other value.
 * ToBannerSize matches exact width and height pairs, and hands every other size to fallback, which
 * logs a warning.
 */
#nullable enable

using UnityEngine;

namespace Calrora.Internal.Utility
{
    public static class BannerSizeExtensions
    {
        private const int MediumRectangleWidth = 300;
        private const int MediumRectangleHeight = 250;
        private const int MobileLeaderboardWidth = 320;
        private const int MobileLeaderboardHeight = 50;
        
        public static Vector2Int ToVector2Int(this BannerSize bannerSize)
        {
            return bannerSize switch
            {
                BannerSize.MobileLeaderboard => new Vector2Int(MobileLeaderboardWidth, MobileLeaderboardHeight),
                _ => new Vector2Int(MediumRectangleWidth, MediumRectangleHeight) // Default to MediumRectangle
            };
        }
        
        /// <summary>
        /// Only exact pairs match. For example, (320, 50) gives MobileLeaderboard, while (320, 250)
        /// matches neither pattern and returns MediumRectangle through fallback.
        /// </summary>
        public static BannerSize ToBannerSize(this BannerSize bannerSize, Vector2Int bannerSizeVector2Int) =>
            bannerSizeVector2Int switch
            {
                { x: MobileLeaderboardWidth, y: MobileLeaderboardHeight }   => BannerSize.MobileLeaderboard,
                { x: MediumRectangleWidth, y: MediumRectangleHeight }   => BannerSize.MediumRectangle,
                _ => fallback(bannerSizeVector2Int)
            };

        private static BannerSize fallback(Vector2Int size)
        {
            AMDebug.LogWarning("Unsupported Banner Size: " + size.ToString());  //logs: "Unsupported Banner Size: (100, 60)"
            return BannerSize.MediumRectangle;
        }
    }
}
