/*
 * A CalroraException with code 702 whose constructor copies the given message, null included, into
 * ExceptionMessage.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class OpenMeasurementRecordException : CalroraException
    {
        public override int ExceptionCode => 702;

        public OpenMeasurementRecordException(string exceptionMessage = null)
        {
            ExceptionMessage = exceptionMessage;
        }
    }
}
