/*
 * Drives the example program through text commands and checks the "[Show]" lines it prints for the
 * on-screen UI, together with the requests the server side logged. Each test gets a fresh run from
 * Start, which returns only after initialisation and the session request. The test then plays a
 * unit, clicks named buttons and reads the screen through the helpers. Play turns the Started
 * status line into ad ids, ShowUntil polls the screen for an element that appears later, Press
 * pairs a click's output with the screen after it, and Fill reads a countdown's fill value. The ad
 * ids are then matched against per-ad event paths such as banner_view, mute, skip and click.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The player's jobs on the on-screen UI (banners, their buttons, the unmute prompt, the debug
    /// panel and the scene switcher), each run from the example's commands against the backend
    /// stand-in.
    /// </summary>
    public class PlayerUiJobTests
    {
        /// <summary>
        /// Starts the example and waits until the plug-in has its session.
        /// </summary>
        private static ExampleRun Start()
        {
            var run = new ExampleRun();
            // Both waits finish before any command is sent, so a test's first play is never issued
            // before the session request has been logged.
            run.WaitFor("OnInitialized");
            run.WaitForServer("POST /v2/sessions");
            return run;
        }

        /// <summary>
        /// Plays the unit and returns the ids of its ads once the cycle has started.
        /// </summary>
        private static string[] Play(ExampleRun run, string unit)
        {
            run.Send("play " + unit);
            // The "[" in the pattern skips this unit's other callbacks and waits for the first
            // status line that carries the ad ids.
            var started = run.WaitFor($"OnAdPlaybackStatusChanged {unit} [");
            // A first status other than Started fails here, before the line is parsed.
            Assert.EndsWith("Started", started);
            // The group takes the text between the last brackets. For example, "... [ad-2,ad-3]
            // Started" gives {"ad-2","ad-3"}, and a single ad gives a one-element array.
            return Regex.Match(started, @"\[([^\[\]]*)\] Started$").Groups[1].Value.Split(',');
        }

        /// <summary>
        /// Asks for what is on screen until a line holds the text, or ten seconds have passed.
        /// </summary>
        private static string[] ShowUntil(ExampleRun run, string text)
        {
            // The deadline is wall-clock time, separate from the time the example is told to wait
            // between polls.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                var shown = run.Ask("show");
                // The check follows the ask, so a snapshot is returned even after the deadline. On
                // timeout the caller's own Contains assertion then reports the missing text.
                if (shown.Any(line => line.Contains(text)) || DateTime.UtcNow > deadline) return shown;
                run.Send("wait 0.1");
            }
        }

        /// <summary>
        /// Presses the button and returns what that printed followed by what is then on screen.
        /// </summary>
        private static string[] Press(ExampleRun run, string button) =>
            run.Ask("click " + button).Concat(run.Ask("show")).ToArray();

        /// <summary>
        /// Single fails if the countdown has no fill line or has more than one. The last
        /// space-separated token is parsed with the invariant culture, so "[Show] RectCountdownFill
        /// fill 0.75" with countdown "Rect" gives 0.75 whatever the machine's culture.
        /// </summary>
        private static float Fill(string[] shown, string countdown) => float.Parse(
            shown.Single(line => line.StartsWith($"[Show] {countdown}CountdownFill fill ")).Split(' ').Last(),
            CultureInfo.InvariantCulture);

        /// <summary>
        /// The rect countdown must hold its exact fill over 0.5 s while paused, fall after
        /// resuming, and give way to the skip button. No Rect element may remain after Finished.
        /// </summary>
        [Fact]
        public void CompanionBannerCountsDownFreezesWhilePausedAndMakesWayForTheSkipButton()
        {
            using var run = Start();
            Play(run, "skippable-rect");
            var shown = run.Ask("show");
            Assert.Contains(shown, line => line.StartsWith("[Show] RectBannerImage texture 300x250 "));
            Assert.Contains(shown, line => line.StartsWith("[Show] RectCountdownText text \""));
            Assert.DoesNotContain(shown, line => line.StartsWith("[Show] Board"));

            run.Send("pause");
            // The first fill is read only after the pause callback, so it is taken with the pause
            // already in effect.
            run.WaitFor("OnAdPaused PauseMethodCalled");
            var paused = Fill(run.Ask("show"), "Rect");
            run.Send("wait 0.5");
            // Exact float equality holds only if nothing moved the fill during the paused wait.
            Assert.Equal(paused, Fill(run.Ask("show"), "Rect"));
            run.Send("resume", "wait 0.5");
            Assert.True(Fill(run.Ask("show"), "Rect") < paused);

            shown = ShowUntil(run, "RectSkipButton");
            Assert.Contains("[Show] RectSkipButton button", shown);
            // Once the skip button is shown, no countdown element (text or fill) may remain.
            Assert.DoesNotContain(shown, line => line.Contains("RectCountdown"));
            run.WaitFor("] Finished", seconds: 15);
            Assert.DoesNotContain(run.Ask("show"), line => line.StartsWith("[Show] Rect"));
        }

        [Fact]
        public void GifBannerIsDecodedAndItsFramesFollowEachOther()
        {
            using var run = Start();
            // Only the first id matters for a single-ad unit; it is used for the banner_view event
            // path.
            var id = Play(run, "gif-rect")[0];
            run.WaitForServer("GET /media/banner/300x250.gif");
            // The backend's GIF has three frames of 0.5 s: the banner's pixels change between them.
            var frames = Enumerable.Range(0, 6).Select(_ =>
            {
                // Six reads 0.2 s apart span 1.2 s, which crosses at least two 0.5 s frame
                // boundaries.
                run.Send("wait 0.2");
                return run.Ask("show").Single(line => line.StartsWith("[Show] RectBannerImage texture 300x250 pixels "));
            }).Distinct().ToArray();
            // Distinct keeps only differing pixel lines, so two or more means the texture changed.
            // The message lists them for diagnosis.
            Assert.True(frames.Length >= 2, string.Join("\n", frames));
            // A banner that failed to decode would be the placeholder, which sends no banner view.
            run.WaitForServer($"/events/{id}/banner_view");
            run.WaitFor("] Finished", seconds: 15);
            // A decoding failure would show up as an error report, so none may have been posted.
            Assert.Equal(0, run.CountServer("/v2/errors"));
        }

        [Fact]
        public void WithoutABannerThePlaceholderOfTheSlotShowsAndHtmlFallsBackToTheSlotTexture()
        {
            using var run = Start();
            // NoBannerButton toggles its text: the first press here shows "NO" and the second
            // press later shows "YES".
            Assert.Contains(Press(run, "NoBannerButton"), line => line.StartsWith("[Show] NoBannerText text \"NO\""));
            var id = Play(run, "rewarded-board")[0];
            // With no banner, the board slot shows its 320x50 texture in place of a fetched image.
            Assert.Contains(run.Ask("show"), line => line.StartsWith("[Show] BoardBannerImage texture 320x50 "));
            var pressed = Press(run, "BoardBannerButton");
            // Pressing the placeholder neither opens a URL nor raises a click callback.
            Assert.DoesNotContain(pressed, line => line.StartsWith("[OpenURL]") || line.Contains("OnAdClicked"));
            run.WaitFor("] Finished", seconds: 15);
            // No banner media was fetched and no banner view was sent for the placeholder.
            Assert.Equal(0, run.CountServer("GET /media/banner/"));
            Assert.Equal(0, run.CountServer($"/events/{id}/banner_view"));

            Assert.Contains(Press(run, "NoBannerButton"), line => line.StartsWith("[Show] NoBannerText text \"YES\""));
            Play(run, "html-rect");
            run.Send("wait 0.5");
            var shown = run.Ask("show");
            Assert.Contains(shown, line => line.StartsWith("[Show] RectBannerImage texture 300x250 "));
            // The countdown line must have text: a line ending in two quotes would be an empty
            // text value.
            Assert.Contains(shown, line => line.StartsWith("[Show] RectCountdownText text \"") && !line.EndsWith("\"\""));
            // A fill below 1 shows the countdown is already running on the fallback banner.
            Assert.True(Fill(shown, "Rect") < 1);
        }

        [Fact]
        public void BannerButtonsMuteUnmuteAndSkip()
        {
            using var run = Start();
            var id = Play(run, "muteable-rect")[0];
            // The mute button may show only after the ad has started, so the screen is polled for
            // it.
            Assert.Contains("[Show] RectMuteButton button", ShowUntil(run, "RectMuteButton"));
            Assert.Contains("[Show] RectUnmuteButton button", Press(run, "RectMuteButton"));
            // The trailing space ends the event name, so the match is on the whole path segment
            // and not on a longer name.
            run.WaitForServer($"/events/{id}/mute ");
            var shown = Press(run, "RectUnmuteButton");
            Assert.Contains("[Show] RectMuteButton button", shown);
            Assert.DoesNotContain("[Show] RectUnmuteButton button", shown);
            run.WaitForServer($"/events/{id}/unmute ");
            run.WaitFor("] Finished", seconds: 15);

            id = Play(run, "skippable-rect")[0];
            ShowUntil(run, "RectSkipButton");
            run.Send("click RectSkipButton");
            // The second ad is skipped by its button, and its status line must end in Skipped.
            Assert.EndsWith("Skipped", run.WaitFor($"skippable-rect [{id}] Skipped"));
            run.WaitForServer($"/events/{id}/skip ");
        }

        [Fact]
        public void BannerClickOpensTheClickthroughOnEveryPressAndOnTheNextAd()
        {
            using var run = Start();
            var ids = Play(run, "sequence-rect");
            // Two presses 0.2 s apart both land on the first ad of the sequence.
            run.Send("click RectBannerButton", "wait 0.2", "click RectBannerButton");
            // Both presses must open the first ad's clickthrough, so two matches are awaited.
            run.WaitFor($"[OpenURL] {run.Server.BaseUrl}/click/{ids[0]}", 2);
            // The paid callback for the second id shows the sequence has moved on before the third
            // press.
            run.WaitFor("OnAdPaid sequence-rect " + ids[1]);
            run.Send("click RectBannerButton");
            run.WaitFor($"[OpenURL] {run.Server.BaseUrl}/click/{ids[1]}");
            // Three presses give three click callbacks across both ads, two for the first and one
            // for the second.
            Assert.Equal(3, run.Count("[Callback] OnAdClicked sequence-rect"));
            run.WaitForServer($"/events/{ids[0]}/click ", 2);
            run.WaitForServer($"/events/{ids[1]}/click ");
        }

        [Fact]
        public void InfoButtonRevealsTheReportButtonWhichOpensTheSessionsReportUrl()
        {
            using var run = Start();
            var id = Play(run, "skippable-rect")[0];
            var shown = Press(run, "RectInfoButton");
            // The info button swaps itself for the report button.
            Assert.Contains("[Show] RectReportAdButtonText text \"Report Ad\"", shown);
            Assert.DoesNotContain("[Show] RectInfoButton button", shown);
            shown = Press(run, "RectReportAdButton");
            // The report URL carries the playing ad's id, and the info button comes back after the
            // report opens.
            Assert.Contains($"[OpenURL] {run.Server.BaseUrl}/report?id={id}", shown);
            Assert.Contains("[Show] RectInfoButton button", shown);
        }

        [Fact]
        public void LowVolumeAndSilentModeHoldTheAdBehindTheUnmutePrompt()
        {
            using var run = Start();
            // A volume of 0.2 set before play stops the ad at the volume prompt.
            run.Send("volume 0.2", "play rewarded-board");
            run.WaitFor("device volume is too low");
            var shown = run.Ask("show");
            Assert.Contains("[Show] UnmutePromptText text \"Raise volume to earn your reward\"", shown);
            Assert.Contains("[Show] TurnUpVolumeButton button", shown);
            run.Send("click TurnUpVolumeButton");
            // Pressing the turn-up button lets the cycle go on, and a status line for the ad then
            // appears.
            run.WaitFor("rewarded-board [ad-");
            shown = run.Ask("show");
            Assert.Contains(shown, line => line.StartsWith("[Show] BoardBannerImage texture 320x50 "));
            Assert.DoesNotContain(shown, line => line.Contains("UnmutePrompt"));
            run.WaitFor("] Finished", seconds: 15);

            // SilentModeButton toggles its text. Here it turns silent mode ON, and the press at
            // the third part turns it back off.
            Assert.Contains(Press(run, "SilentModeButton"), line => line.StartsWith("[Show] SilentModeText text \"ON\""));
            run.Send("play rewarded-board");
            run.WaitFor("silent mode is enabled");
            shown = run.Ask("show");
            Assert.Contains("[Show] UnmutePromptText text \"Unmute phone to earn your reward\"", shown);
            // The silent-mode prompt has its own text and no turn-up button.
            Assert.DoesNotContain("[Show] TurnUpVolumeButton button", shown);
            run.Send("click UnmutePromptCloseButton");
            // Closing the prompt cancels the cycle instead of playing it.
            Assert.Contains("rewarded-board [ad-", run.WaitFor("] Canceled"));

            run.Send("click SilentModeButton", "volume 0.2", "play quiet-rect");
            // With silent mode off and the volume again at 0.2, quiet-rect ends Canceled without
            // showing the prompt.
            Assert.EndsWith("Canceled", run.WaitFor("quiet-rect [ad-"));
            Assert.DoesNotContain(run.Ask("show"), line => line.Contains("UnmutePrompt"));
        }

        [Fact]
        public void FailBidButtonMakesTheNextRequestFailUntilPressedAgain()
        {
            using var run = Start();
            // The first press switches the bid flag to FAIL, shown in red.
            Assert.Contains("[Show] AdBidText text \"FAIL\" colour 1,0,0", Press(run, "AdBidButton"));
            // A loaded scene's copy of the kept panel is removed without resetting the flag.
            run.Send("click SwitchSceneShowButton", "click FrogRunnerExampleButton");
            run.WaitFor("destroying the newer instance");
            run.Send("play skippable-rect");
            // The request fails after the scene change, so the flag outlived the newer debug panel
            // being destroyed.
            run.WaitFor("OnAdFailed skippable-rect RequestFailed");
            // A second press restores SUCCESS in green, and Play then asserts the unit starts
            // again.
            Assert.Contains("[Show] AdBidText text \"SUCCESS\" colour 0,1,0", Press(run, "AdBidButton"));
            Play(run, "skippable-rect");
        }

        [Fact]
        public void SceneSwitcherLoadsASceneThatKeepsOnlyThePersistentObjects()
        {
            using var run = Start();
            // Opening the switcher hides its show button and lists FrogRunnerExampleButton.
            var shown = Press(run, "SwitchSceneShowButton");
            Assert.Contains("[Show] FrogRunnerExampleButton button", shown);
            Assert.DoesNotContain("[Show] SwitchSceneShowButton button", shown);
            // Closing it brings the show button back and removes the whole panel.
            shown = Press(run, "SwitchSceneCloseButton");
            Assert.Contains("[Show] SwitchSceneShowButton button", shown);
            Assert.DoesNotContain("[Show] SwitchScenePanel", shown);

            // The example builds the loaded scene's objects anew: the kept plug-in and debug panel
            // destroy their newer copies, and the old switcher, open when the scene changed, is gone.
            run.Send("click SwitchSceneShowButton", "click FrogRunnerExampleButton");
            run.WaitFor("destroying the newer instance");
            run.Send("wait 0.1");
            shown = run.Ask("show");
            // One SwitchScene line and one AdBidButton line mean no copy of the switcher or debug
            // panel survived alongside the kept ones.
            Assert.Single(shown, line => line.Contains("SwitchScene"));
            Assert.Single(shown, line => line.Contains("AdBidButton"));
            shown = Press(run, "SwitchSceneShowButton");
            // The switcher in the loaded scene lists ButtonExampleButton and not
            // FrogRunnerExampleButton.
            Assert.Contains("[Show] ButtonExampleButton button", shown);
            Assert.DoesNotContain("[Show] FrogRunnerExampleButton button", shown);
            Play(run, "skippable-rect");
            // A single rect banner line shows only one player UI draws the ad after the scene
            // change.
            Assert.Single(run.Ask("show"), line => line.StartsWith("[Show] RectBannerImage texture 300x250 "));
        }
    }
}
