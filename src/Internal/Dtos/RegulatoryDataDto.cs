/*
 * Gathers privacy data for a request from the regulatory service. The COPPA flag is always filled.
 * The GDPR flag and the consent strings are filled only when sendConsentStrings is true, and
 * otherwise stay null.
 */
using System;
using Calrora.Internal.Utility;


namespace Calrora.Internal.Dtos
{
  [Serializable]
    public class RegulatoryDataDto
    {
        public bool? gdpr_applies;
        public bool? coppa_applies;
        public string gpp;
        public string gpp_sid;
        public string tc;
        public string us_privacy;

        public RegulatoryDataDto(
            IRegulatoryService regulatoryService, 
            bool sendConsentStrings, 
            ISessionRepository sessionRepository
        )
        {
            coppa_applies = regulatoryService.GetCoppaApplies();
            if(!sendConsentStrings) return;
            
            // A non-null GDPR value from the session repository takes precedence. A null
            // repository or a null value falls back to the service's own answer.
            gdpr_applies = sessionRepository?.GetGdprApplies() ?? regulatoryService.GetGdprApplies();
            gpp = regulatoryService.GetGppString();
            gpp_sid = regulatoryService.GetGppSidString();
            tc = regulatoryService.GetTcString();
            us_privacy = regulatoryService.GetUsPrivacyString();
        }
    }
}
