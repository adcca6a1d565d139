/*
 * Maps an ad pause reason to a warning text and logs it through AMDebug.LogWarning, so output is
 * subject to AMDebug's logging mode check. Four reasons have their own fixed message constants,
 * and every other value gets a generic message built from the enum name.
 */
using Calrora.Internal;
using Calrora.Internal.Utility;

namespace Calrora
{
    public static class AdPauseReasonExtensions
    {
        internal const string PhoneVolumeLoweredWarning = "Ad can't play as the device volume is too low.";
        internal const string PhoneMutedWarning = "Ad can't play as silent mode is enabled.";
        internal const string TimeScaleSetToZeroWarning = "Ad can't play as Time.timeScale is set to 0.";
        internal const string PauseMethodCalledWarning = "Ad can't play as CalroraPlugin.PauseAd() was called.";
        internal const string AppInBackgroundWarning = "Ad can't play as the app is in the background.";

        public static void LogWarningMessage(this AdPauseReason adPauseReason)
        {
            switch (adPauseReason)
            {
                case AdPauseReason.PhoneVolumeLowered:
                    AMDebug.LogWarning(PhoneVolumeLoweredWarning);
                    break;
                case AdPauseReason.PhoneMuted:
                    AMDebug.LogWarning(PhoneMutedWarning);
                    break;
                case AdPauseReason.PauseMethodCalled:
                    AMDebug.LogWarning(PauseMethodCalledWarning);
                    break;
                case AdPauseReason.AppInBackground:
                    AMDebug.LogWarning(AppInBackgroundWarning);
                    break;
                default:
                    // Reasons without a dedicated case fall here, and the interpolation uses the
                    // enum member name, so a value named X logs "Ad can't play: X.".
                    AMDebug.LogWarning($"Ad can't play: {adPauseReason}.");
                    break;
            }
        }
    }
}
