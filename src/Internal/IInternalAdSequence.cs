using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;
using System.Threading.Tasks;

namespace Calrora.Internal
{
    /// <summary>
    /// NumAds counts only valid ads, while NumAdSlots also counts voiceover slots, so the two can
    /// differ. HasLoaded and HasAds are separate flags. Load takes an index and yields a single ad,
    /// while LoadAll covers the whole sequence. Both take the same cached flag.
    /// </summary>
    internal interface IInternalAdSequence
    {
        /// <summary>
        /// Id of ad sequnce.
        /// </summary>
        string AdUnitId { get; }

        /// <summary>
        /// Indicator of whether this IAdSequence object contains ads.
        /// </summary>
        bool HasLoaded { get; }

        /// <summary>
        /// Array of IAudioAds.
        /// </summary>
        IInternalAudioAd[] Ads { get; }

        /// <summary>
        /// Returns a bookean indicating whether there are ads in this instance.
        /// </summary>
        bool HasAds { get; }

        /// <summary>
        /// Returns int indicating how many valid ads are in the sequence.
        /// </summary>
        int NumAds { get; }

        /// <summary>
        /// Returns how many valid ad slots (valid ad or a voiceover) are in the sequence
        /// </summary>
        int NumAdSlots { get; }

        /// <summary>
        /// Returns total duration of the ad sequence.
        /// </summary>
        float Duration { get; }

        /// <summary>
        /// Loads all audio files and companion media for this sequence.
        /// </summary>
        /// <param name="adCreationUtility"></param>
        Task LoadAll(IAdCreationUtility adCreationUtility, bool cached);

        /// <summary>
        /// Loads a number of audio files and companion media, up to the specified index.
        /// </summary>
        /// <param name="adCreationUtility"></param>
        Task<IInternalAudioAd> Load(IAdCreationUtility adCreationUtility, int index, bool cached = false);

        /// <summary>
        /// Get the ad at the given index.
        /// </summary>
        /// <param name="index"></param>
        IInternalAudioAd GetAd(int index);
    }
}
