/*
 * A CalroraException that always reports code 407; its constructor stores a non-null message as
 * ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class SessionConfigurationInvalidException : CalroraException
    {
        public override int ExceptionCode => 407;

        public SessionConfigurationInvalidException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
