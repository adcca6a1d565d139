/*
 * A CalroraException that always reports code 111; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class GifDataFailedDownloadException : CalroraException
    {
        public override int ExceptionCode => 111;

        public GifDataFailedDownloadException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
