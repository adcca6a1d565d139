/*
 * A CalroraException that always reports code 403; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class SessionJsonDecodeException : CalroraException
    {
        public override int ExceptionCode => 403;

        public SessionJsonDecodeException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
