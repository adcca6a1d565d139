/*
 * A CalroraException with code 600 that requires a message and stores it as ExceptionMessage.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class UnknownException : CalroraException
    {
        public override int ExceptionCode => 600;

        public UnknownException(string exceptionMessage)
        {
            ExceptionMessage = exceptionMessage;
        }
    }
}
