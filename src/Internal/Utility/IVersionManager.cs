/*
 * Tells whether the major or minor part differs between two version strings.
 */
namespace Calrora.Internal.Utility
{
    public interface IVersionManager
    {
        bool HasMajorOrMinorVersionChanged(string previousVersion, string currentVersion);
    }
}
