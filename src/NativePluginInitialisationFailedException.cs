/*
 * A CalroraException with the fixed code 400; a non-null message passed to the constructor becomes
 * ExceptionMessage, otherwise that property stays null.
 */
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public class NativePluginInitialisationFailedException : CalroraException
    {
        public override int ExceptionCode => 400;

        public NativePluginInitialisationFailedException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
