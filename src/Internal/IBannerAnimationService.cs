/*
 * Contract for animating a banner by media type, using progress bar values as longs and countdown
 * values as ints. It can be stopped, queried as active and disposed.
 */
using System;

namespace Calrora.Internal
{
    internal interface IBannerAnimationService : IDisposable
    {
        bool Active { get; }
        void Animate(Banner banner, MediaType mediaType,
            long progressBarDuration, long progressBarTime, long progressBarMinimum,
            int countdownTime, int countdownMinimum);
        void Stop();
    }
}
