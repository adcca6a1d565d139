/*
 * A CalroraException with the fixed code 105; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AudioClipFailedDownloadException : CalroraException
    {
        public override int ExceptionCode => 105;

        public AudioClipFailedDownloadException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
