/*
 * Supplies privacy and consent values: the GPP, TC and US privacy strings, a content rating, and
 * nullable COPPA and GDPR flags.
 */
namespace Calrora.Internal.Utility
{
    public interface IRegulatoryService
    {
        string GetGppString();
        string GetGppSidString();
        string GetTcString();
        string GetUsPrivacyString();
        bool? GetCoppaApplies();
        bool? GetGdprApplies();
        string GetContentRatingString();
    }
}
