/*
 * A CalroraException whose code is always 108; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class BannerFailedDownloadException : CalroraException
    {
        public override int ExceptionCode => 108;

        public BannerFailedDownloadException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
