/*
 * Declares a disposable request that Send drives as a coroutine; completion, response code,
 * errors, download progress and the overall RequestResult are read from it afterwards.
 */
using System;
using System.Collections;

namespace Calrora.Internal
{
    public interface IWebRequest : IDisposable
    {
        bool IsDone { get; }
        string Url { get; }
        IEnumerator Send();
        long GetRequestResponseCode();
        string GetRequestErrorString();
        string GetTimeoutErrorString();
        long GetTotalBytesToDownload();
        long GetBytesDownloaded();
        RequestResult GetRequestResult();
    }
}
