/*
 * A CalroraException that always reports code 100; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AdRequestInternalException : CalroraException
    {
        public override int ExceptionCode => 100;

        public AdRequestInternalException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
