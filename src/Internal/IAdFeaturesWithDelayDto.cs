namespace Calrora.Internal
{
    /* Base for classes that specify delay for certain features*/
    internal interface IAdFeaturesWithDelayDto
    {
        /// <summary>
        /// This is a long, the same type as SkipDelay and MuteDelay in IAdFeaturesDto.
        /// </summary>
        long Delay { get; }
    }
}
