/*
 * Counts taps since the last ResetTapCount, with OnUpdate as its per-update hook.
 */
namespace Calrora.Internal.Interfaces
{
    public interface ITapCounterUtility
    {
        int TapsSinceLastReset { get; }
        void OnUpdate();
        void ResetTapCount();
    }
}
