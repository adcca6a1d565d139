/*
 * A CalroraException with the fixed code 904; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that property stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class GifLockObjectAcquisitionFailedException : CalroraException
    {
        public override int ExceptionCode => 904;

        public GifLockObjectAcquisitionFailedException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
