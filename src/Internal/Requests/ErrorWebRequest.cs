/*
 * Builds a POST request that sends an error report as JSON to the session's error URL, with a user
 * agent if one is set, the JSON content type, the API key and the session's extra headers.
 */
using System.Collections.Generic;
using Calrora.Internal.Dtos;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Requests
{
    /// <summary>
    /// Class handles sending an error report to the error endpoint.
    /// </summary>
    internal class ErrorWebRequest : WebRequest
    {
        internal ErrorWebRequest(ISessionRepository repository, string apiKey, ErrorRequestDto errorDto) 
            : base(repository.GetErrorUrl(), PostMethodProtocol, repository.GetRequestTimeout())
        {
            if (!string.IsNullOrEmpty(repository.GetUserAgent()))
            {
                SetHeader(UserAgentHeader, repository.GetUserAgent());
            }
            SetHeader(ContentTypeHeader, ContentTypeJson);
            SetHeader(ApiKeyHeader, apiKey);
            // Session headers are set after the fixed ones, and a null header map is skipped.
            foreach (KeyValuePair<string, string> pair in repository.GetHeaders() ?? new Dictionary<string, string>())
            {
                SetHeader(pair.Key, pair.Value);
            }
            SetBody(CalroraJsonUtility.ToJson(errorDto));
        }
    }
}
