using System.Linq;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The jobs behind the scenes (error reports, the mediation adapter, tap counting, the plug-in's
    /// lifecycle, logging), each run from the example's commands against the backend stand-in.
    /// </summary>
    public class BackgroundJobTests
    {
        [Fact]
        public void ReportsEachExceptionTypeOnceWhenTheGameInitializesAfterTheSceneLoaded()
        {
            using var run = new ExampleRun(new[] { "--manual-init" });
            run.Send("init");
            run.WaitFor("[Init] True");
            run.WaitForServer("POST /v2/sessions");
            // The unit's audio URL answers 404, twice.
            run.Send("play missing-audio");
            run.WaitFor("OnAdFailed missing-audio RequestFailed");
            run.Send("play missing-audio");
            run.WaitFor("OnAdFailed missing-audio RequestFailed", 2);
            var report = run.WaitForServer("POST /v2/errors");
            Assert.Contains("key=ok status=200", report);
            Assert.Contains("\"code\":105", report);
            Assert.Contains("/media/audio/600001.wav. Response code: 404", report);
            Assert.Contains("\"session\":{\"id\":\"sess-1\"}", report);
            Assert.Contains("\"ad_request\":{\"id\":\"req-", report);
            run.Send("play skippable-rect");
            run.WaitForServer("/impression ");
            Assert.Equal(1, run.CountServer("POST /v2/errors"));
        }

        [Fact]
        public void MediationReplaysTheLastUnitRecordsItsResultAndEventsAndEndsItAfter32Seconds()
        {
            using var run = new ExampleRun(new[] { "--mediation" });
            run.WaitFor("[Mediation] Initialize");
            run.WaitFor("OnInitialized");
            // Before any PlayAd there is no unit to replay.
            Assert.Contains(run.Ask("mediate"), line => line.Contains("[Mediation] RecordAdRequestResult Failed"));
            // The game's own ad is not recorded for the mediation SDK.
            run.Send("play rewarded-board");
            run.WaitFor("] Finished", seconds: 15);
            Assert.Equal(0, run.Count("[Mediation] RecordEvent"));
            run.Send("mediate");
            run.WaitFor("[Mediation] RecordAdRequestResult Finished");
            run.WaitFor("] Started", 2);
            run.WaitFor("[Mediation] RecordEvent Start");
            // A request during that ad stops it and fails.
            run.Send("mediate");
            run.WaitFor("[Mediation] RecordEvent Stopped");
            Assert.Equal(2, run.Count("[Mediation] RecordAdRequestResult Failed"));
            Assert.Contains("rewarded-board", run.WaitFor("] Stopped"));
            // A replayed ad that cannot be skipped is still ended 32 s after the request.
            run.Send("mediate");
            run.WaitFor("[Mediation] RecordAdRequestResult Finished", 2);
            run.WaitFor("] Started", 3);
            run.Send("pause");
            run.WaitFor("[Mediation] RecordEvent Stopped", 2, seconds: 45);
            Assert.Equal(0, run.Count("Can't skip a non skippable ad"));
        }

        [Fact]
        public void AdRequestsCarryThePlayersTapsSinceTheLastRequest()
        {
            using var run = new ExampleRun();
            run.WaitFor("OnInitialized");
            run.Send("click SwitchSceneShowButton", "click SwitchSceneCloseButton", "click SwitchSceneShowButton",
                "play skippable-rect");
            run.WaitFor("] Finished", seconds: 15);
            run.Send("play skippable-rect");
            run.WaitFor("] Finished", 2, seconds: 15);
            var requests = run.Server.Lines.Where(line => line.StartsWith("POST /v2/aaf/") && line.Contains("\"cached\":false")).ToArray();
            Assert.Equal(2, requests.Length);
            Assert.Contains("\"taps\":3", requests[0]);
            Assert.Contains("\"taps\":0", requests[1]);
        }

        [Fact]
        public void ThePluginSurvivesSceneLoadsAndEndsItsAdWhenDestroyed()
        {
            using var run = new ExampleRun();
            run.WaitFor("OnInitialized");
            // The loaded scene's copy of the plug-in is destroyed and the first one plays.
            run.Send("click SwitchSceneShowButton", "click FrogRunnerExampleButton");
            run.WaitFor("destroying the newer instance");
            run.Send("play skippable-rect");
            run.WaitFor("] Started");
            // Leaving FrogRunner destroys the plug-in while its ad plays.
            run.Send("click SwitchSceneShowButton", "click ButtonExampleButton");
            run.WaitFor("] Stopped");
            run.WaitForServer("/stop ");
            // The next scene's plug-in takes over.
            run.WaitFor("OnInitialized", 2);
            run.Send("play skippable-rect");
            run.WaitFor("] Finished", seconds: 15);
            Assert.Equal(1, run.Count("destroying the newer instance"));
            Assert.Equal(1, run.CountServer("/stop "));
            Assert.Equal(1, run.Count("] Finished"));
        }

        [Fact]
        public void LoggingModeSelectsTheLinesThatAppear()
        {
            using var run = new ExampleRun();
            run.WaitFor("[Log] <b>[Calrora]</b> Calrora v10.2.2 initialized.");
            run.WaitFor("OnInitialized");
            run.Send("set LoggingMode OnlyErrorsAndWarnings", "play skippable-rect");
            run.WaitFor("] Started");
            // A second request during the ad is refused with a warning.
            Assert.Contains(run.Ask("play skippable-rect"), line => line.StartsWith("[Warning]"));
            Assert.Equal(0, run.Count("Ad playback started"));
            run.Send("set LoggingMode OnlyErrors");
            Assert.DoesNotContain(run.Ask("play skippable-rect"), line => line.StartsWith("[Warning]"));
            run.WaitFor("] Finished", seconds: 15);
            Assert.Contains(run.Ask("play"), line => line.StartsWith("[Error]"));
        }
    }
}
