/*
 * A serializable CalroraException that always reports code 107; its constructor stores a non-null
 * message as ExceptionMessage and otherwise leaves it null.
 */
using JetBrains.Annotations;
using System;

namespace Calrora
{
    [PublicAPI]
    [Serializable]
    public class AudioPlayerStartFailureException : CalroraException
    {
        public override int ExceptionCode => 107;

        public AudioPlayerStartFailureException(string exceptionMessage = null)
        {
            if (exceptionMessage != null)
            {
                ExceptionMessage = exceptionMessage;
            }
        }
    }
}
