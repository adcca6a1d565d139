/*
 * Kinds of network connection: unknown, Wi-Fi, or a cellular generation from 2G to 5G.
 */
namespace Calrora.Internal
{
    public enum Bandwidth
    {
        Unknown, Wifi, Cellular2G, Cellular3G, Cellular4G, Cellular5G
    }
}
