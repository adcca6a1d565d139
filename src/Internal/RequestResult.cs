/*
 * Lists request outcomes: success, a generic failure or timeout, or a specific server, ad-unit or
 * decoding error.
 */
namespace Calrora.Internal
{
    public enum RequestResult
    {
        Success,
        Failed,
        Timeout,
        Unknown,
        NotAvailable,
        IncorrectApiKey,
        FrequencyReached,
        InvalidBody,
        NotFound,
        AdUnitNotFound,
        DeviceNotAudible,
        InvalidAdUnit,
        JsonDecodeFailed
    }
}
