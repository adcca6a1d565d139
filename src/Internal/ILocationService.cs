/*
 * Abstracts device location: the user's permission, the service status and the last fix.
 */
using UnityEngine;

namespace Calrora.Internal
{
    public interface ILocationService
    {
        bool IsEnabledByUser { get; }
        GeoStatus Status { get; }
        LocationInfo LastData { get; }
    }
}
