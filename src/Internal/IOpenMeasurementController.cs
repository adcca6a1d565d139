/*
 * Gives the open-measurement controller a single teardown hook.
 */
namespace Calrora.Internal
{
    public interface IOpenMeasurementController
    {
        void OnDestroy();
    }
}
