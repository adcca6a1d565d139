/*
 * Records the app's bundle id, taken from the supplied application utility, for inclusion in error
 * reports.
 */
using System;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class ErrorAppObjectDto
    {
        public string package_name;
        
        public ErrorAppObjectDto(IApplicationUtility applicationUtility)
        {
            package_name = applicationUtility.BundleId;
        }
    }
}
