/*
 * Holds a companion banner's texture, size, backup flag, media type and source dto, all fixed at
 * construction.
 */
using Calrora.Internal;
using Calrora.Internal.Dtos;
using JetBrains.Annotations;
using UnityEngine;

namespace Calrora
{
    [PublicAPI]
    public class CompanionBanner : IInternalCompanionBanner
    {
        public Texture2D Texture { get; }
        public BannerSize BannerSize { get; }
        public bool BackupBanner { get; }
        public MediaType MediaType { get; }
        public AdCompanionBannerDto AdCompanionBannerDto { get; }

        internal CompanionBanner(Texture2D texture, BannerSize bannerSize, bool backupBanner,
            AdCompanionBannerDto dto, MediaType mediaType)
        {
            Texture = texture;
            BannerSize = bannerSize;
            BackupBanner = backupBanner;
            MediaType = mediaType;

            // A null dto leaves AdCompanionBannerDto null, while the texture and the other values
            // are still stored.
            if (dto != null)
            {
                AdCompanionBannerDto = dto;
            }
        }
    }
}
