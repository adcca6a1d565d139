/*
 * Gives a mediation adapter's controller its per-update and teardown hooks.
 */
namespace Calrora.Internal
{
    public interface IMediationAdapterController
    {
        void OnUpdate();
        void OnDestroy();
    }
}
