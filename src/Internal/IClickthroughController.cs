/*
 * Performs a clickthrough and reports it through an event that carries a string.
 */
using System;

namespace Calrora.Internal
{
    internal interface IClickthroughController
    {
        void PerformClickthrough();
        event Action<string> OnClickthroughPerformed;
    }
}
