using System;

namespace Calrora
{
    /// <summary>
    /// This enum represents in which builds logs are written to a file.
    /// </summary>
    [Serializable]
    public enum FileLoggingMode
    {
        /// <summary>
        /// Disabled is zero, so default(FileLoggingMode) writes no log file.
        /// </summary>
        Disabled,
        EditorAndDevelopmentBuilds,
        OnlyEditor
    }
}
