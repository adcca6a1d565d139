/*
 * A CalroraException whose code is always 902; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class GifPlaybackFailedException : CalroraException
    {
        public override int ExceptionCode => 902;

        public GifPlaybackFailedException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
