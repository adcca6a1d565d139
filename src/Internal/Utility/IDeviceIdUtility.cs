/*
 * Supplies an identifier for the device.
 */
namespace Calrora.Internal.Utility
{
    public interface IDeviceIdUtility
    {
        string GetDeviceId();
    }
}
