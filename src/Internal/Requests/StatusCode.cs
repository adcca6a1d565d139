namespace Calrora.Internal.Requests
{
    /// <summary>
    /// HTTP status codes of the backend. Long-backed, because the response code is a long.
    /// </summary>
    internal enum StatusCode : long
    {
        SuccessOk = 200,
        SuccessCreated = 201,
        NotAvailable = 204,
        BadRequest = 400,
        Forbidden = 403,
        NotFound = 404,
        FrequencyReached = 429,
        AdUnitNotFound = 460,
        DeviceNotAudible = 461,
        InvalidAdUnit = 462,
        ServerError = 500
    }
}
