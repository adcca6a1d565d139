/*
 * Read-only progress bar settings: a total duration and a starting value, both as longs.
 */
namespace Calrora.Internal
{
    internal interface IAdFeaturesProgressBarDto
    {
        long Duration { get; }
        long InitialValue { get; }
    }
}
