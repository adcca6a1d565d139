using System;

namespace Calrora
{
    /// <summary>
    /// This interface represents custom exception handler that can be registered using Calrora.RegisterExceptionHandler method.
    /// </summary>
    public interface IExceptionHandler
    {

        /// <summary>
        /// Pass any exception objects you catch here.
        /// </summary>
        /// <param name="exception"></param>
        void RecordException(Exception exception);

        /// <summary>
        /// Value indicating ad's ID between start and complete tracking events. It's strongly recommended to set this property for error tracking.
        /// </summary>
        string CurrentAdId { set; }

        /// <summary>
        /// Value indicating ad request's ID between start and complete tracking events. It's strongly recommended to set this property for error tracking.
        /// </summary>
        string CurrentAdRequestId { get; set; }
    }
}
