/*
 * A CalroraException with code 700 whose constructor copies the given message, null included, into
 * ExceptionMessage.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class OpenMeasurementInitialisationException : CalroraException
    {
        public override int ExceptionCode => 700;

        public OpenMeasurementInitialisationException(string exceptionMessage = null)
        {
            ExceptionMessage = exceptionMessage;
        }
    }
}
