/*
 * Read-only countdown feature settings, exposing only the countdown's initial value.
 */
namespace Calrora.Internal
{
    internal interface IAdFeaturesCountdownDto
    {
        long InitialValue { get; }
    }
}
