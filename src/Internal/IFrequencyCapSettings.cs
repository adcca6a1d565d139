/*
 * Exposes a single frequency cap duration, in seconds, as a read-only float.
 */
namespace Calrora.Internal
{
    public interface IFrequencyCapSettings
    {
         float durationInSeconds { get; }
    }
}
