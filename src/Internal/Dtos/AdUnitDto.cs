/*
 * Holds an ad unit's id, together with its placement and banner size as raw strings. Those strings
 * are mapped to SDK enums each time the properties are read.
 */
using System;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{

    [Serializable]
    public class AdUnitDto
    {
        public string id;
        public string placement;
        public string banner_size;

        public AudioTypeSelected AdFormat
        {
            get
            {
                // Matching is exact and case-sensitive, so "rewarded", null or any unknown
                // placement all fall back to Rewarded.
                switch (placement)
                {
                    case "REWARDED":
                        return AudioTypeSelected.Rewarded;
                    case "SKIPPABLE":
                        return AudioTypeSelected.Skippable;
                }

                return AudioTypeSelected.Rewarded;
            }
        }

        public BannerSize BannerSize
        {
            get
            {
                // Only the two exact names are mapped. Null or any other value yields
                // MediumRectangle, so an unknown size cannot be told apart from
                // "MEDIUM_RECTANGLE".
                switch (banner_size)
                {
                    case "MEDIUM_RECTANGLE":
                        return Calrora.BannerSize.MediumRectangle;
                    case "MOBILE_LEADERBOARD":
                        return Calrora.BannerSize.MobileLeaderboard;
                }

                return Calrora.BannerSize.MediumRectangle;
            }
        }
    }
}
