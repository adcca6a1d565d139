using System.Linq;
using System.Threading.Tasks;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;

namespace Calrora.Internal
{
    /// <summary>
    /// Class handles creation of internal ad objects and organises them in an array <see cref="ads"/>. Responsible for providing an easy way to access data from internal ad objects. Manages loading logic of ads.
    /// </summary>
    internal class InternalAdSequence : IInternalAdSequence
    {
        //Dtos
        private readonly AdUnitDto unit;
        /// <summary>
        /// ads and adsProcessed share their indexes with adDtos.
        /// </summary>
        private readonly AdDto[] adDtos;

        // Indexes correspond to each other
        private bool[] adsProcessed;
        private IInternalAudioAd[] ads;

        /// <summary>
        /// Slot index i in every array refers to adDtos[i].
        /// </summary>
        public string AdUnitId => unit.id;
        /// <summary>True if every ad has been processed (loaded or failed), false otherwise. Could potentially be that all ads failed after getting processed.</summary>
        public bool HasLoaded => ads != null && adsProcessed.All(f => f);
        /// <summary>
        /// Internal audio ads stored in <see cref="ads"/>. Empty if <see cref="HasLoaded"/> is false.
        /// Compacts per-slot entries: skips null slots left by failed loads, so <c>Ads.Length</c> can be
        /// less than <c>adDtos.Length</c> when one or more slots failed or were not yet loaded.
        /// </summary>
        public IInternalAudioAd[] Ads => HasLoaded ? ads.OfType<IInternalAudioAd>().ToArray() : new IInternalAudioAd[0];

        /// <summary>
        /// True if <see cref="Ads"/> is greater than 0, false otherwise.
        /// </summary>
        public bool HasAds => Ads.Length != 0;
        /// <summary>
        /// Returns count of <see cref="Ads"/>
        /// </summary>
        public int NumAds => Ads.Length;
        /// <summary>
        /// The total number of ad slots in the sequence, equal to the length of <c>adDtos</c>.
        /// This may include slots where ads were not loaded or failed, so it will typically be 
        /// greater than or equal to the length of the populated ads array.
        /// </summary>
        public int NumAdSlots => adDtos.Length;

        /// <summary>
        /// The total playback time of this sequence, in seconds. Equal to the sum of the durations of
        /// all loaded ads within this sequence, derived directly from <see cref="Ads"/>.
        /// </summary>
        public float Duration => Ads.Select(a => a.Duration).Sum();

        /// <summary>
        /// Populated during initialization of the class for easy accessibility.
        /// </summary>
        public InternalAdSequence(AdResponseDto dto)
        {
            unit = dto.ad_unit;
            adDtos = dto.ads;
            // Both arrays take their length from dto.ads. With zero ads, HasLoaded is true at once
            // because All on an empty array is true.
            adsProcessed = new bool[dto.ads.Length];
            ads = new IInternalAudioAd[dto.ads.Length];
        }
        
        /// <summary>
        /// <para>Loads all ads in parallel.</para>
        /// <para>Cached parameter indicates whether session was derived from cached session or a newly fetched one.</para>
        /// </summary>
        /// <param name="adCreationUtility">Reference of sdk's instance for downloading cached vs non-cached ads.</param>
        /// <param name="cached">Bool to know if this is a cached ad or not.</param>
        public async Task LoadAll(IAdCreationUtility adCreationUtility, bool cached)
        {
            if (adDtos == null) return;
            // All slots load concurrently. If a load throws, its slot is never marked processed
            // and HasLoaded stays false.
            await Task.WhenAll(Enumerable.Range(0, adDtos.Length).Select(index => Load(adCreationUtility, index, cached)));
        }

        /// <summary>
        /// Use LoadAll() for loading all ads in parallel.
        /// </summary>
        /// <returns>An instance of IInternalAudioAd or null</returns>
        public async Task<IInternalAudioAd> Load(IAdCreationUtility adCreationUtility, int index, bool cached)
        {
            if (adDtos == null || index < 0 || index >= adDtos.Length)
            {
                return null;
            }
            IInternalAudioAd ad = await adCreationUtility.GetInternalAudioAd(unit, adDtos[index], cached);
            // A null result leaves the slot null but still marks it processed, so HasLoaded can be
            // true with gaps. Ads skips those gaps.
            if (ad != null)
            {
                ads[index] = ad;
            }
            adsProcessed[index] = true;
            return ad;
        }

        /// <summary>
        /// Gets IInternalAudioAd at specified index. Will be null if ad failed to load.
        /// </summary>
        public IInternalAudioAd GetAd(int index)
        {
            // Until every slot is processed this returns null, even for slots that already loaded.
            if (!HasLoaded || index < 0 || index >= ads.Length)
            {
                return null;
            }
            return ads[index];
        }
    }
}
