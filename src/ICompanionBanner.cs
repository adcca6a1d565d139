using UnityEngine;

namespace Calrora
{
    /// This interface represents the companion banner.
    public interface ICompanionBanner
    {
        /// This value sets gets texture of a banner.
        Texture2D Texture { get; }
        
        /// This value sets gets banner size options.
        BannerSize BannerSize { get; }
        
        /// This value tells if the banner is a backup banner.
        bool BackupBanner { get;  }
    }
}
