/*
 * A CalroraException with code 701; the constructor copies the given message, null included, into
 * ExceptionMessage.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class OpenMeasurementStartException : CalroraException
    {
        public override int ExceptionCode => 701;

        public OpenMeasurementStartException(string exceptionMessage = null)
        {
            ExceptionMessage = exceptionMessage;
        }
    }
}
