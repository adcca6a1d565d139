using System.Linq;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The jobs of the public API, each run from the example's commands against the backend
    /// stand-in.
    /// </summary>
    public class PublicApiJobTests
    {
        [Fact]
        public void PlaysAnAdWithItsBannerFromRequestToFinished()
        {
            using var run = new ExampleRun();
            run.WaitFor("OnInitialized");
            run.WaitForServer("POST /v2/sessions");
            run.Send("play skippable-rect 0-1-1");
            run.WaitFor("skippable-rect [ad-", 1);
            Assert.Contains("Started", run.WaitFor("OnAdPlaybackStatusChanged skippable-rect"));
            Assert.Contains("OnAdPaid skippable-rect", run.WaitFor("OnAdPaid"));
            var shown = run.Ask("show");
            Assert.Contains(shown, line => line.Contains("RectBannerImage texture 300x250"));
            Assert.Contains(shown, line => line.Contains("RectCountdownText text"));
            run.WaitFor("] Finished", seconds: 15);
            var request = run.WaitForServer("POST /v2/aaf/requests");
            Assert.Contains("\"amid\":\"0-1-1\"", request);
            foreach (var trackingEvent in new[] { "impression", "start", "first_quartile", "midpoint", "third_quartile", "complete" })
            {
                run.WaitForServer("/" + trackingEvent + " ");
                Assert.Equal(1, run.CountServer("/" + trackingEvent + " "));
            }
        }
    }
}
