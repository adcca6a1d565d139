/*
 * Reports, with a flag, when a banner image is displayed, and whether a custom banner is used.
 */
using System;

namespace Calrora.Internal
{
    public interface IUIController
    {
        event Action<bool> OnBannerImageDisplayed;
        bool IsCustomBannerUsed();
        void OnDestroy();
    }
}
