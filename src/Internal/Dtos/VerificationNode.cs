/*
 * Exposes the vendor, resource and parameters strings through the IVerificationNode properties.
 * The property that returns the single resource field is named Resources.
 */
using System;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class VerificationNode : IVerificationNode
    {
        public string vendor;
        public string resource;
        public string parameters;

        public string Vendor { 
            get
            {
                return vendor;
            } 
        }

        public string Resources { 
            get
            {
                return resource;
            } 
        }

        public string Parameters { 
            get
            {
                return parameters;
            } 
        }

    }
}
