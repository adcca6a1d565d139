/*
 * A CalroraException that always reports code 903; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class GifTexturesDecodeException : CalroraException
    {
        public override int ExceptionCode => 903;

        public GifTexturesDecodeException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
