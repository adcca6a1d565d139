/*
 * Holds the two banner slots and the unmute prompt; any of them may be unset.
 */
using Calrora.Internal.UI;

namespace Calrora.Internal
{
    public class UiElements
    {
        public Banner mediumRectangleBanner;
        public Banner mobileLeaderboardBanner;
        public UnmutePrompt unmutePrompt;
    }
}
