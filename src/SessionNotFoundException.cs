/*
 * A CalroraException with the fixed code 406; a non-null constructor message becomes
 * ExceptionMessage, otherwise that property stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class SessionNotFoundException : CalroraException
    {
        public override int ExceptionCode => 406;

        public SessionNotFoundException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
