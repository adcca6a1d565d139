/*
 * Holds an ad unit id plus optional ad ids, null when not given.
 */
namespace Calrora
{
    public class AdSequence
    {
        public string AdUnitId { get; }
        public string[] AdIds { get; }

        public AdSequence(string adUnitId, string[] adIds = null)
        {
            AdUnitId = adUnitId;
            AdIds = adIds;
        }
    }
}
