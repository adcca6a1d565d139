/*
 * Declares a pausable stopwatch that can be started, stopped, paused and resumed, and that reports
 * elapsed time.
 */
namespace Calrora.Internal.Utility
{
    public interface ITimer
    {
        bool IsPaused { get; }
        void Start();
        void Stop();
        void Pause();
        void Resume();
        float GetElapsedTime();
    }
}
