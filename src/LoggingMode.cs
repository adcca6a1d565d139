using System;

namespace Calrora
{
    /// <summary>
    /// This enum represents logging mode of the Calrora SDK.
    /// </summary>
    [Serializable]
    public enum LoggingMode
    {
        /// <summary>
        /// AllLogs is zero, so default(LoggingMode) logs everything.
        /// </summary>
        AllLogs,
        OnlyErrorsAndWarnings,
        OnlyErrors
    }
}
