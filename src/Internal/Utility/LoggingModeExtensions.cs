/*
 * Gates logging by LoggingMode: info logs only under AllLogs, warnings under AllLogs or
 * OnlyErrorsAndWarnings, and errors in every mode.
 */
#nullable enable

namespace Calrora.Internal.Utility
{
    public static class LoggingModeExtensions
    {
        public static bool CanLog(this LoggingMode loggingMode) => loggingMode == LoggingMode.AllLogs;
        
        public static bool CanLogWarning(this LoggingMode loggingMode) => loggingMode == LoggingMode.AllLogs || 
                                                                          loggingMode == LoggingMode.OnlyErrorsAndWarnings;

        public static bool CanLogError(this LoggingMode loggingMode) => true;
    }
}
