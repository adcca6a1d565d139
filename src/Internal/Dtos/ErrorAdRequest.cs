/*
 * Identifies the ad request that an error report refers to, by its id.
 */
using System;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class ErrorAdRequest
    {
        public string id;

        public ErrorAdRequest(string adRequestId)
        {
            id = adRequestId;
        }
    }
}
