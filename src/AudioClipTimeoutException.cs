/*
 * A CalroraException with the fixed code 115; a non-null constructor message becomes
 * ExceptionMessage, otherwise that property stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AudioClipTimeoutException : CalroraException
    {
        public override int ExceptionCode => 115;

        public AudioClipTimeoutException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
