namespace Calrora
{
    /// <summary>
    /// This enum is used to represent the state of the location service.
    /// </summary>
    public enum GeoStatus
    {
        /// <summary>
        /// Stopped is zero, so an unset status reads as Stopped.
        /// </summary>
        Stopped,
        Initializing,
        Running,
        Failed
    }
}
