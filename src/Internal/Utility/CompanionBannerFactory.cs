/*
 * Builds the companion banner shown with an ad from a downloaded texture, falling back to a
 * bundled default image loaded from Resources. The default path depends on the banner size, and
 * the media type decides whether the downloaded texture, the default, or a web view backed by the
 * default is used; other media types give null.
 */
using Calrora.Internal.Dtos;
using UnityEngine;

namespace Calrora.Internal.Utility
{
    internal static class CompanionBannerFactory
    {
        private const string DefaultMediumRectangleBannerPath = "Banners/medium-rectangle-banner";
        private const string DefaultMobileLeaderboardBannerPath = "Banners/mobile-leaderboard-banner";

        public static CompanionBanner CreateCompanionBanner(Texture2D bannerTexture, BannerSize bannerSize, AdCompanionBannerDto dto, MediaType mediaType)
        {
            CompanionBanner companionBanner = null;

            // Any size other than MediumRectangle uses the leaderboard default.
            var loadPath = bannerSize == BannerSize.MediumRectangle
                ? DefaultMediumRectangleBannerPath
                : DefaultMobileLeaderboardBannerPath;
            
            switch (mediaType)
            {
                case MediaType.Image:
                case MediaType.Gif:
                    // Unity's object truth test is false for null and for destroyed textures, so
                    // either case uses the default.
                    if (bannerTexture)
                    {
                        companionBanner = new CompanionBanner(bannerTexture, bannerSize, false, dto, mediaType);
                    }
                    else
                    {
                        var banner = Resources.Load<Texture2D>(loadPath);
                        if (banner != null)
                        {
                            // The fallback is marked with true and carries no DTO, unlike a banner
                            // built from the response.
                            companionBanner = new CompanionBanner(banner, bannerSize, true, null, mediaType);
                        }
                        else
                        {
                            AMDebug.Log("Calrora Banner not found in Resources folder: " + loadPath);
                        }
                    }
                    break;
                case MediaType.WebView:
                    // The default texture is loaded even for a web view and may be null if the
                    // resource is missing.
                    var defaultBannerTex = Resources.Load<Texture2D>(loadPath);
                    companionBanner = new CompanionBanner(defaultBannerTex, bannerSize, false, dto, mediaType);
                    break;
                default:
                    break;
            }
            
            return companionBanner;
        }
    }
}
