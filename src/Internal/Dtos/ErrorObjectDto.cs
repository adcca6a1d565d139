using System;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
    /// <summary>
    /// Error code and an optional message, copied from a CalroraException.
    /// </summary>
    [Serializable]
    public class ErrorObjectDto
    {
        public int code;
        
        [CanBeNull]
        public string message;

        public ErrorObjectDto(CalroraException exception)
        {
            code = exception.ExceptionCode;
            message = exception.ExceptionMessage;
        }
    }
}
