/*
 * Base for the coded exceptions: subclasses supply a numeric code, may set a message, and each
 * instance records its UTC creation time.
 */
using System;
using JetBrains.Annotations;

namespace Calrora
{
    [PublicAPI]
    public abstract class CalroraException : Exception
    {
        public abstract int ExceptionCode { get; }
        public string ExceptionMessage { get; protected set; }
        public DateTime Timestamp { get; } = DateTime.UtcNow;
    }
}
