/*
 * Wraps a UnityWebRequest behind IWebRequest. A subclass creates the wrapped request with a URL
 * and method, and callers then set the body, headers and an optional download buffer before
 * running Send as a coroutine. Send applies the stored timeout immediately before starting the
 * transfer. Once the request has completed, GetRequestResult turns network errors and HTTP status
 * codes into a RequestResult, and the byte helpers report progress from the Content-Length header
 * and from the buffered data.
 */
using System;
using System.Collections;
using System.Text;
using JetBrains.Annotations;
using UnityEngine.Networking;
using Calrora.Internal.Utility;

namespace Calrora.Internal.Requests
{
    internal class WebRequest : IWebRequest
    {
        /// <summary>
        /// Created by the URL/method constructor. The timeout-only constructor leaves it null, so a
        /// subclass has to assign it before any other member is used.
        /// </summary>
        protected UnityWebRequest unityWebRequest;

        protected const string UserAgentHeader = "User-Agent";
        protected const string ApiKeyHeader = "x-api-key";
        
        protected const string PostMethodProtocol = "POST";
        protected const string GetMethodProtocol = "GET";
        protected const string ContentTypeHeader = "Content-Type";
        protected const string ContentTypeJson = "application/json";

        /// <summary>
        /// Compared exactly with the request's error text to tell a timeout apart from other
        /// network errors.
        /// </summary>
        private const string TimeoutErrorResponse = "Request timeout";

        private readonly int requestTimeout;

        /// <summary>
        /// Both read through unityWebRequest, so they throw if no request has been assigned yet.
        /// </summary>
        public bool IsDone => unityWebRequest.isDone;
        public string Url => unityWebRequest.url;

        protected WebRequest(
            [NotNull] string url, 
            [NotNull] string method, 
            [NotNull] int requestTimeout
        )
        {
            this.requestTimeout = requestTimeout;
            unityWebRequest = new UnityWebRequest(url, method);
        }

        protected WebRequest(
            [NotNull] int requestTimeout
        ) => this.requestTimeout = requestTimeout;

        /// <summary>
        /// The timeout is applied here rather than in a constructor, so it also covers requests
        /// that subclasses assign. SendWebRequest starts the transfer, and CalroraAsyncOperation
        /// wraps it as an enumerator for yielding.
        /// </summary>
        public IEnumerator Send()
        {
            unityWebRequest.timeout = requestTimeout;
            return new CalroraAsyncOperation(unityWebRequest.SendWebRequest());
        }

        public long GetRequestResponseCode() => unityWebRequest.responseCode;

        public string GetRequestErrorString() => unityWebRequest.error;

        /// <summary>
        /// Reports the configured timeout in seconds, the unit UnityWebRequest.timeout uses. For
        /// example, 10 gives "Timed out after 10 seconds.".
        /// </summary>
        public string GetTimeoutErrorString() => $"Timed out after {requestTimeout} seconds.";

        public long GetTotalBytesToDownload()
        {
            long totalToDownload = 0;
            var strContentLength = unityWebRequest.GetResponseHeader("Content-Length");

            // A missing, empty or non-numeric Content-Length logs a warning and returns 0, because
            // TryParse sets its out value to 0 on failure. For example, "2048" returns 2048.
            if (string.IsNullOrEmpty(strContentLength) || !long.TryParse(strContentLength, out totalToDownload))
            {
                AMDebug.LogWarning("Unable to retrieve total bytes expected from Content-Length header.");
            }

            return totalToDownload;
        }

        public long GetBytesDownloaded()
        {
            // Without a download handler nothing is buffered, and a handler that received no byte
            // holds no data, so both report 0; see CreateDownloadHandler.
            if (unityWebRequest.downloadHandler != null)
            {
                return unityWebRequest.downloadHandler.data?.Length ?? 0;
            }

            return 0;
        }

        public virtual RequestResult GetRequestResult()
        {
            // Calling this before the request has completed logs a message and reports Failed
            // instead of throwing.
            if (!unityWebRequest.isDone)
            {
                AMDebug.Log("Can't get RequestStatus until request is done.");
                return RequestResult.Failed;
            }

            // Network errors are checked before the status code. Only the exact timeout text
            // yields Timeout, and any other connection failure yields Failed.
            if (unityWebRequest.isNetworkError)
            {
                if (unityWebRequest.error == TimeoutErrorResponse)
                {
                    return RequestResult.Timeout;
                }

                return RequestResult.Failed;
            }

            // Response codes that are not declared StatusCode members return Unknown, so the cast
            // below only ever sees known codes.
            if (!Enum.IsDefined(typeof(StatusCode), unityWebRequest.responseCode))
            {
                return RequestResult.Unknown;
            }

            // Both success members count as Success. A declared member with no case here falls
            // through to Unknown.
            switch ((StatusCode) unityWebRequest.responseCode)
            {
                case StatusCode.SuccessOk:
                case StatusCode.SuccessCreated:
                    return RequestResult.Success;

                case StatusCode.NotAvailable: // No Ads available.
                    return RequestResult.NotAvailable;

                case StatusCode.Forbidden: // Invalid Api Key.
                    return RequestResult.IncorrectApiKey;

                case StatusCode.FrequencyReached: // The limit for the ad showing frequency in a session has been reached.
                    return RequestResult.FrequencyReached;

                case StatusCode.BadRequest: // The request's body isn't valid.
                    return RequestResult.InvalidBody;

                case StatusCode.NotFound: // The resource is no more available.
                    return RequestResult.NotFound;

                case StatusCode.AdUnitNotFound: // The ad unit isn't valid.
                    return RequestResult.AdUnitNotFound;

                case StatusCode.DeviceNotAudible: // The device's audio volume is lower than the estimated volume.
                    return RequestResult.DeviceNotAudible;

                case StatusCode.InvalidAdUnit:
                    return RequestResult.InvalidAdUnit;

                case StatusCode.ServerError: // Unified with failed request.
                    return RequestResult.Failed;
            }

            return RequestResult.Unknown;
        }

        /// <summary>
        /// Disposes the wrapped UnityWebRequest, so the response code, error and buffered data
        /// should be read before this is called.
        /// </summary>
        public void Dispose()
        {
            unityWebRequest.Dispose();
        }

        public void SetBody(string body)
        {
            // The body is logged only for POST requests, at debug level, but it is attached for
            // any method.
            if (unityWebRequest.method == PostMethodProtocol)
            {
                AMDebug.LogDebug($"Web Request Body: {body}");
            }

            // The string is encoded as UTF-8 bytes and replaces any earlier upload handler. A null
            // body throws from GetBytes.
            var bodyRaw = new UTF8Encoding().GetBytes(body);
            unityWebRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        }

        public void SetHeader(string key, string value)
        {
            // Only the API key's value is masked, and only in the debug log; the real value is
            // still set on the request.
            var loggedValue = key == ApiKeyHeader ? "***" : value;
            AMDebug.LogDebug($"Web Request Header: {key} => {loggedValue}");
            unityWebRequest.SetRequestHeader(key, value);
        }

        public string GetHeader(string key) => unityWebRequest.GetRequestHeader(key);

        /// <summary>
        /// Must be called before Send for the response body to be buffered, and it replaces any
        /// existing download handler.
        /// </summary>
        public void CreateDownloadHandler() => unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
    }
}
