/*
 * A CalroraException that always reports code 106; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AudioClipFailedDecodeException : CalroraException
    {
        public override int ExceptionCode => 106;

        public AudioClipFailedDecodeException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
