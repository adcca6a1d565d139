/*
 * A CalroraException with the fixed code 104; a non-null constructor message becomes
 * ExceptionMessage, otherwise that property stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AdRequestTimeoutException : CalroraException
    {
        public override int ExceptionCode => 104;

        public AdRequestTimeoutException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
