/*
 * Holds an advertising identifier string together with its type, both fixed at construction.
 */
namespace Calrora.Internal
{
    /// <summary>
    /// Advertising identifier. 
    /// </summary>
    public class AdvertisingId
    {
        public string Id { get; }
        public string Type { get; }

        public AdvertisingId(string id, string type)
        {
            Id = id;
            Type = type;
        }
    }
}
