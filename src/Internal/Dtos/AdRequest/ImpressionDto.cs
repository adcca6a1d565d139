/*
 * Builds the impression part of an ad request from plain settings, wrapping the banner flag, ad
 * unit id and frequency cap count in their nested DTOs and turning an optional moment into a
 * moments array.
 */
using System;

namespace Calrora.Internal.Dtos.AdRequest
{
    /// <summary>
    /// Field names are the JSON keys when the object is serialized by field name, so renaming one
    /// changes the request body.
    /// </summary>
    [Serializable]
    public class ImpressionDto
    {
        public bool test;
        public CreativeDto creative;
        public string content_rating;
        public bool cached;
        public AdRequestAdUnitDto ad_unit;
        public MomentDto[] moments;
        public int? taps;
        
        public ImpressionDto(bool forceTestAds, string contentRating, bool allowMarkup, bool isAdCached, string adUnitIdValue,
            int adUnitIntervalAdCount, Moment moment = null, int? tapCount = null)
        {
            test = forceTestAds;
            creative = new CreativeDto
            {
                companion_banner = new BannerDto(allowMarkup)
            };
            content_rating = contentRating;
            cached = isAdCached;
            ad_unit = new AdRequestAdUnitDto
            {
                id = adUnitIdValue,
                frequency_cap = new FrequencyCapDto(adUnitIntervalAdCount)
            };
            // The array is empty rather than null when no moment is given, and holds exactly one
            // entry otherwise.
            moments = CreateMomentsArray(moment);
            // Left null when no tap count is passed; CalroraJsonUtility.ToJson skips null fields,
            // so the key is then omitted.
            taps = tapCount;
        }

        private static MomentDto[] CreateMomentsArray(Moment moment)
        {
            if (moment == null)
            {
                return Array.Empty<MomentDto>();
            }

            return new MomentDto[]
            {
                new MomentDto
                {
                    amid = moment.Amid,
                    custom_event = moment.CustomEventName
                }
            };
        }
    }
}
