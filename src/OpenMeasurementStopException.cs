/*
 * A CalroraException with code 703; the constructor copies the given message, null included, into
 * ExceptionMessage.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class OpenMeasurementStopException : CalroraException
    {
        public override int ExceptionCode => 703;

        public OpenMeasurementStopException(string exceptionMessage = null)
        {
            ExceptionMessage = exceptionMessage;
        }
    }
}
