/*
 * A CalroraException whose code is always 103; the constructor copies a non-null message into
 * ExceptionMessage and ignores a null one.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class AdRequestUnexpectedResponseException : CalroraException
    {
        public override int ExceptionCode => 103;

        public AdRequestUnexpectedResponseException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
