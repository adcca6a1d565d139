/*
 * A CalroraException that always reports code 110; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class GifInitialFrameDecodeException : CalroraException
    {
        public override int ExceptionCode => 110;

        public GifInitialFrameDecodeException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
