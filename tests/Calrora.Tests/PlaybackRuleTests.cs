/*
 * Exercises the rules ad playback depends on, mostly with real controllers wired to fakes and to
 * an engine host whose frames the tests run. Pure helpers are checked directly: time-unit
 * conversion, an ad's kind from its skip and mute delays, and the pause controller's reason set.
 * The other tests follow one pattern: a fake raises an event the controller listens to, or a pause
 * reason changes. The test then reads the resulting pause reasons, UI state, listener volume or
 * timings. Tests that change AudioListener.volume reset it to 1 in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrora.Internal;
using Calrora.Internal.Dtos;
using Calrora.Internal.UI;
using Calrora.Internal.Utility;
using Plugins.Calrora.Scripts.Game.Internal.Objects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// The rules playback rests on: time units, an ad's kind, pause reasons, the frequency cap
    /// window, the device's volume and silent mode, the unmute prompt and the banner countdown.
    /// </summary>
    [Collection("Engine")]
    public class PlaybackRuleTests
    {
        [Fact]
        public void TimeUnitsConvertToMillisecondsAndAnythingElseGivesZero()
        {
            long Milliseconds(long time, string unit) => TimeUtility.ToMilliseconds(new TimeDto { time = time, unit = unit });

            Assert.Equal(250, Milliseconds(250, "ms"));
            Assert.Equal(3000, Milliseconds(3, "s"));
            // A capital M is minutes, so 2 × 60000 = 120000 ms, and h is hours, so 2 × 3600000 =
            // 7200000 ms.
            Assert.Equal(120000, Milliseconds(2, "M"));
            Assert.Equal(7200000, Milliseconds(2, "h"));
            // A negative time, an unknown unit and a null DTO all give 0 rather than throwing.
            Assert.Equal(0, Milliseconds(-1, "s"));
            Assert.Equal(0, Milliseconds(5, "d"));
            Assert.Equal(0, TimeUtility.ToMilliseconds(null));
        }

        [Fact]
        public void AnAdIsMuteableSkippableOrNeitherByItsDelays()
        {
            var skippable = RuleTests.Ad(skipMs: 2000, muteMs: 3600000);
            Assert.True(skippable.IsSkippable && skippable.IsStandardAd);
            Assert.False(skippable.IsMuteable);
            // A 4000 ms skip delay is still skippable, while the 4001 ms pair below is not, which
            // puts the limit between the two.
            Assert.True(RuleTests.Ad(skipMs: 4000, muteMs: 3600000).IsSkippable);

            // With a 1000 ms mute delay the ad counts as muteable and stops being skippable, even
            // though its 2000 ms skip delay alone makes an ad skippable.
            var muteable = RuleTests.Ad(skipMs: 2000, muteMs: 1000);
            Assert.True(muteable.IsMuteable && muteable.IsStandardAd);
            Assert.False(muteable.IsSkippable);

            var rewarded = RuleTests.Ad(skipMs: 4001, muteMs: 4001);
            // Both delays above 4000 ms make an ad neither skippable, muteable nor standard. The
            // later tests use this 4001, 4001 pair as their rewarded ad.
            Assert.False(rewarded.IsSkippable || rewarded.IsMuteable || rewarded.IsStandardAd);

            // eCPM comes in millionths and the duration in milliseconds.
            Assert.Equal(2.5f, skippable.Ecpm);
            Assert.Equal(4f, skippable.Duration);
        }

        [Fact]
        public void PauseReasonsPauseOnceAndResumeWhenTheLastIsRemoved()
        {
            var pause = new PauseController();
            var events = new List<string>();
            pause.OnAdPauseReasonAdded = reason => events.Add("added " + reason);
            pause.OnAdPauseReasonRemoved = reason => events.Add("removed " + reason);
            pause.OnFirstPauseReasonAdded = reason => events.Add("paused " + reason);
            pause.OnAllPauseReasonsRemoved = () => events.Add("resumed");

            // The repeated PhoneMuted is a duplicate and fires nothing, and only the first reason
            // fires the paused event.
            pause.AddPauseReason(AdPauseReason.PhoneMuted);
            pause.AddPauseReason(AdPauseReason.PhoneMuted);
            pause.AddPauseReason(AdPauseReason.PauseMethodCalled);
            pause.RemovePauseReason(AdPauseReason.PhoneMuted);
            // Removing a reason that was never added fires nothing, so the expected list has no
            // entry for AppInBackground.
            pause.RemovePauseReason(AdPauseReason.AppInBackground);
            Assert.True(pause.HasPauseReason(AdPauseReason.PauseMethodCalled));
            Assert.False(pause.HasPauseReason(AdPauseReason.PhoneMuted));
            pause.RemovePauseReason(AdPauseReason.PauseMethodCalled);

            Assert.False(pause.HasPauseReasons);
            // For the first reason, added comes before paused; for the last reason, removed comes
            // before resumed.
            Assert.Equal(new[]
            {
                "added PhoneMuted", "paused PhoneMuted", "added PauseMethodCalled", "removed PhoneMuted",
                "removed PauseMethodCalled", "resumed"
            }, events);
        }

        [Fact]
        public void FrequencyCapCountsImpressionsInsideOneWindow()
        {
            var host = RuleTests.FreshEngine();
            // The repository fake returns whatever cap holds at call time, so the test can change
            // the settings between calls.
            IFrequencyCapSettings cap = null;
            var repository = Fake.Of<ISessionRepository>(out var fake);
            fake.On(nameof(ISessionRepository.GetFrequencyCapSettings), _ => cap);
            var handler = new FrequencyCapHandler(repository, host);
            var resets = 0;
            handler.OnFrequencyCapTimerReset += () => resets++;

            // Without a cap, or with a window of no length, nothing is counted.
            handler.UpdateImpressions("a");
            cap = new FrequencyCapSettings(0);
            handler.UpdateImpressions("a");
            Assert.Equal(0, handler.GetTotalAdCounts());

            cap = new FrequencyCapSettings(0.5f);
            // The clock is read just before the first counted impression, so the later check shows
            // the reset came no sooner than the 0.5 s window.
            var opened = Time.realtimeSinceStartup;
            handler.UpdateImpressions("a");
            handler.UpdateImpressions("a");
            handler.UpdateImpressions("b");
            // Four updates give a total of three, because the impression with an empty unit id is
            // not counted.
            handler.UpdateImpressions("");
            Assert.Equal(2, handler.GetAdCountForUnit("a"));
            Assert.Equal(3, handler.GetTotalAdCounts());

            // Once the reset event has fired, the counts are zero and at least 0.5 s has passed
            // since the window opened.
            RuleTests.RunUntil(() => resets == 1);
            Assert.True(Time.realtimeSinceStartup - opened >= 0.5f);
            Assert.Equal(0, handler.GetTotalAdCounts());

            // The next impression opens a new window, which ends in turn.
            handler.UpdateImpressions("b");
            Assert.Equal(1, handler.GetAdCountForUnit("b"));
            RuleTests.RunUntil(() => resets == 2);
            Assert.Equal(0, handler.GetTotalAdCounts());

            // Disposing clears the counts and ends the window without a reset event.
            handler.UpdateImpressions("b");
            handler.Dispose();
            Assert.Equal(0, handler.GetTotalAdCounts());
            // After 0.7 s, longer than the 0.5 s window, the reset count is still 2, so disposing
            // stopped the pending reset.
            EngineHost.RunFor(0.7f);
            Assert.Equal(2, resets);
        }

        [Fact]
        public void VolumeBelowThePlacementThresholdOrSilentModePausesTheAd()
        {
            RuleTests.FreshEngine();
            // 0.2 is below the 0.3 threshold of the first ad, which is expected to pause as soon
            // as it is set.
            AudioListener.volume = 0.2f;
            var pause = new PauseController();
            var osPlugin = new EditorOsPlugin();
            var dispatcher = new RuntimeThreadDispatcher();
            var controller = new OsPluginController(pause, null, osPlugin, new CalroraSettings(), new ApplicationUtility(), dispatcher, null);

            // Simulates the device: the silent flag goes into the editor debug key in PlayerPrefs
            // and the volume into the editor plug-in. Queued handlers run only when the dispatcher
            // updates.
            void Device(float volume, bool silent)
            {
                PlayerPrefs.SetInt(CalroraDebugPanel.PlayerPrefEditorSilentModeDebuggingKey, silent ? 1 : 0);
                osPlugin.SetSystemVolume(volume);
                osPlugin.OnSilentModeChanged();
                dispatcher.OnUpdate();
            }

            bool Paused(AdPauseReason reason) => pause.HasPauseReason(reason);

            try
            {
                // Without an ad there is no threshold, and nothing is paused.
                controller.AdUpdated(null);
                Assert.False(pause.HasPauseReasons);

                controller.AdUpdated(RuleTests.Ad(4001, 4001, volumeThreshold: 0.3f));
                Assert.True(Paused(AdPauseReason.PhoneVolumeLowered));
                Device(0.25f, false);
                Assert.True(Paused(AdPauseReason.PhoneVolumeLowered));
                // At exactly the threshold the ad resumes, so only a volume strictly below it
                // pauses: 0.25 < 0.3 pauses, 0.3 does not.
                Device(0.3f, false);
                Assert.False(Paused(AdPauseReason.PhoneVolumeLowered));
                Device(0.3f, true);
                Assert.True(Paused(AdPauseReason.PhoneMuted));
                Device(0.3f, false);
                Assert.False(Paused(AdPauseReason.PhoneMuted));

                // A muteable ad clears both reasons, and the next ad below its threshold pauses again.
                Device(0.1f, true);
                // Skip 2000 and mute 1000 make this the muteable ad, which neither low volume nor
                // silence pauses, even at 0.1 in silent mode.
                controller.AdUpdated(RuleTests.Ad(2000, 1000, volumeThreshold: 0.3f));
                Assert.False(pause.HasPauseReasons);
                controller.AdUpdated(RuleTests.Ad(4001, 4001, volumeThreshold: 0.3f));
                Assert.True(Paused(AdPauseReason.PhoneVolumeLowered) && Paused(AdPauseReason.PhoneMuted));

                // With a threshold of zero, silent mode does not pause.
                Device(1f, false);
                controller.AdUpdated(RuleTests.Ad(4001, 4001, volumeThreshold: 0f));
                // A volume of 0.1 is not below a threshold of 0 either, so neither reason is
                // added.
                Device(0.1f, true);
                Assert.False(pause.HasPauseReasons);
            }
            finally
            {
                // Clearing the ad and restoring the listener volume keep this controller and the
                // lowered volume from affecting later tests.
                controller.AdUpdated(null);
                AudioListener.volume = 1f;
            }
        }

        [Fact]
        public void DeviceEventsAreHandledOnTheMainThreadAndAnInterruptionInTheBackgroundIsIgnored()
        {
            // A task run on the main thread may queue another, which runs in the same update.
            var dispatcher = new RuntimeThreadDispatcher();
            var ran = new List<string>();
            dispatcher.ExecuteOnMainThread(() =>
            {
                ran.Add("first");
                dispatcher.ExecuteOnMainThread(() => ran.Add("queued by the first"));
            });
            dispatcher.OnUpdate();
            // The second update finds nothing queued, so each task ran exactly once.
            dispatcher.OnUpdate();
            Assert.Equal(new[] { "first", "queued by the first" }, ran);

            var pause = new PauseController();
            var osPlugin = Fake.Of<IOsPlugin>(out var device);
            var silent = false;
            device.On(nameof(IOsPlugin.GetSystemAudioVolume), _ => 1f);
            // The lambda reads silent on each call, so flipping the local later changes what the
            // fake device reports.
            device.On(nameof(IOsPlugin.SilentModeIsActivated), _ => silent);
            var player = Fake.Of<IPlaybackController>(out var playerFake);
            var stops = 0;
            playerFake.On(nameof(IPlaybackController.StopAd), _ => stops++);
            playerFake.Set(nameof(IPlaybackController.AdHasBegunPlaying), true);
            var controller = new OsPluginController(pause, player, osPlugin, new CalroraSettings(), Fake.Of<IApplicationUtility>(), dispatcher, null);
            try
            {
                // Unplugging headphones in silent mode pauses the ad, once the main thread runs.
                controller.AdUpdated(RuleTests.Ad(4001, 4001, volumeThreshold: 0.3f));
                silent = true;
                // The headphones handler only queues its work, so the pause reason appears after
                // the dispatcher's update, not during the event.
                device.Event<Action>(nameof(IOsPlugin.OnHeadphonesStateChanged))();
                Assert.False(pause.HasPauseReason(AdPauseReason.PhoneMuted));
                dispatcher.OnUpdate();
                Assert.True(pause.HasPauseReason(AdPauseReason.PhoneMuted));

                // An audio interruption stops the ad, but not while the app is in the background.
                controller.OnApplicationPause(true);
                device.Event<Action>(nameof(IOsPlugin.OnAudioInterruptionBegan))();
                dispatcher.OnUpdate();
                Assert.Equal(0, stops);
                controller.OnApplicationPause(false);
                device.Event<Action>(nameof(IOsPlugin.OnAudioInterruptionBegan))();
                dispatcher.OnUpdate();
                Assert.Equal(1, stops);
            }
            finally
            {
                controller.AdUpdated(null);
            }
        }

        [Fact]
        public void ProgressCallbacksMayChangeTheirListAndAPlayingAdIsNotCanceled()
        {
            var host = RuleTests.FreshEngine();
            var handler = Fake.Of<IExceptionHandler>();
            var coroutines = new CoroutineUtility(handler);
            var player = new PlaybackController(host, new EditorOsPlugin(), new PauseController(), new CalroraSettings(), Fake.Of<IGifHandler>(),
                new SessionRepository(new PlayerPrefsUtility(new SemanticVersionManager())), coroutines, handler);
            var results = new List<InternalAdPlaybackStatus>();
            player.OnAdPlaybackCompleted += results.Add;
            var fired = new List<string>();
            Action half = null;
            // The half callback unregisters itself and registers a new one while callbacks are
            // being fired. The new 0.75 callback still fires in the same play, and neither change
            // throws.
            half = () =>
            {
                fired.Add("half");
                player.UnregisterPlaybackCallback(half);
                player.RegisterPlaybackCallback(() => fired.Add("three quarters"), 0.75f, false);
            };
            player.RegisterPlaybackCallback(half, 0.5f, false);

            // The ad lasts 1000 ms, so the callbacks fall at about 500 and 750 ms.
            coroutines.StartSafeCoroutine(host, player.PlayAd(RuleTests.Ad(4001, 4001, durationMs: 1000), host.gameObject.AddComponent<AudioSource>()));
            RuleTests.RunUntil(() => player.AdHasBegunPlaying);
            // Cancelling after playback has begun does not cut the ad short: it runs on and
            // reports Finished exactly once.
            player.CancelAd();
            RuleTests.RunUntil(() => results.Count > 0);

            Assert.Equal(InternalAdPlaybackStatus.Finished, results.Single());
            Assert.Equal(new[] { "half", "three quarters" }, fired);
        }

        [Fact]
        public void SkipAndMuteReachTheWebViewOfAnAdWhoseBannerSlotIsMissing()
        {
            var host = RuleTests.FreshEngine();
            var osPlugin = Fake.Of<IOsPlugin>(out var device);
            var shown = new List<string>();
            // The fakes record the order in which the web-view buttons are shown.
            device.On(nameof(IOsPlugin.ShowWebViewSkipButton), _ =>
            {
                shown.Add("skip");
                return null;
            });
            device.On(nameof(IOsPlugin.ShowWebViewMuteButton), _ =>
            {
                shown.Add("mute");
                return null;
            });
            var player = Fake.Of<IPlaybackController>(out var playerFake);
            var pause = new PauseController();
            // UiElements is empty, so there is no banner slot, yet the skip and mute buttons still
            // reach the OS plug-in's web view.
            new UIController(Fake.Of<IAdController>(), player, pause, Fake.Of<IClickthroughController>(), osPlugin, new UiElements(),
                Fake.Of<IExceptionHandler>(), Fake.Of<IGifHandler>(), new SessionRepository(new PlayerPrefsUtility(new SemanticVersionManager())),
                Fake.Of<IOsPluginController>(), new BannerAnimationService(osPlugin, host, pause));
            var banner = Fake.Of<IInternalCompanionBanner>(out var bannerFake);
            bannerFake.Set(nameof(IInternalCompanionBanner.MediaType), MediaType.WebView);
            var ad = Fake.Of<IInternalAudioAd>(out var adFake);
            adFake.Set(nameof(IInternalAudioAd.CompanionBanner), banner);

            // Starting playback of an ad with a WebView banner makes the controller send the later
            // skip and mute events to the OS plug-in, in that order.
            playerFake.Event<Action<IInternalAudioAd>>(nameof(IPlaybackController.OnAdPlaybackStarted))(ad);
            playerFake.Event<Action>(nameof(IPlaybackController.OnSkipButtonAvailable))();
            playerFake.Event<Action>(nameof(IPlaybackController.OnMuteButtonAvailable))();
            Assert.Equal(new[] { "skip", "mute" }, shown);
        }

        [Fact]
        public void TimerListenerReportsAboutEveryInterval()
        {
            var host = RuleTests.FreshEngine();
            var reports = new List<float>();
            var started = Time.realtimeSinceStartup;
            // With an interval of 4, the first report is expected between 3.5 and 4.5 s after
            // start.
            var listener = new TimerListener(new Calrora.Internal.Utility.Timer(), 4, 30, host)
            {
                onUpdate = (left, fraction) => reports.Add(Time.realtimeSinceStartup - started)
            };
            listener.Start();
            RuleTests.RunUntil(() => reports.Count == 1, 4.5f);
            listener.Stop();
            Assert.InRange(reports[0], 3.5f, 4.5f);
        }

        [Fact]
        public void UnmutePromptShowsOnlyForARewardedAdPausedForItsVolume()
        {
            var host = RuleTests.FreshEngine();
            var prompt = Prompt(host, out var promptText, out var turnUpButton, out var closeButton);
            var player = Fake.Of<IPlaybackController>(out var playerFake);
            var cancels = 0;
            playerFake.On(nameof(IPlaybackController.CancelAd), _ => cancels++);
            var pause = new PauseController();
            var osPlugin = new EditorOsPlugin();
            var repository = new SessionRepository(new PlayerPrefsUtility(new SemanticVersionManager()));
            new UIController(Fake.Of<IAdController>(), player, pause, Fake.Of<IClickthroughController>(), osPlugin,
                new UiElements { unmutePrompt = prompt }, Fake.Of<IExceptionHandler>(), Fake.Of<IGifHandler>(), repository,
                Fake.Of<IOsPluginController>(), new BannerAnimationService(osPlugin, host, pause));

            try
            {
                // Skip and mute of 4001 make this the rewarded ad. Its 0.42 threshold also sets
                // where the turn-up button raises the volume.
                playerFake.Set(nameof(IPlaybackController.AudioAd), RuleTests.Ad(4001, 4001, volumeThreshold: 0.42f));
                // The prompt is checked when a pause reason changes, so each later change of ad is
                // followed by one.
                pause.AddPauseReason(AdPauseReason.PhoneVolumeLowered);
                Assert.True(prompt.gameObject.activeSelf);
                Assert.Equal("Raise volume to earn your reward", promptText.text);
                Assert.True(turnUpButton.gameObject.activeSelf && closeButton.gameObject.activeSelf);

                // Muted wins over a lowered volume, and has no turn-up button.
                pause.AddPauseReason(AdPauseReason.PhoneMuted);
                Assert.Equal("Unmute phone to earn your reward", promptText.text);
                Assert.False(turnUpButton.gameObject.activeSelf);

                // Once the ad has begun, the prompt has no close button.
                playerFake.Set(nameof(IPlaybackController.AdHasBegunPlaying), true);
                pause.RemovePauseReason(AdPauseReason.PhoneMuted);
                Assert.Equal("Raise volume to earn your reward", promptText.text);
                Assert.False(closeButton.gameObject.activeSelf);

                // Turning up raises the volume to the threshold's next tenth, and to 0.1 at least.
                turnUpButton.onClick.Invoke();
                Assert.Equal(0.5f, AudioListener.volume);
                playerFake.Set(nameof(IPlaybackController.AudioAd), RuleTests.Ad(4001, 4001, volumeThreshold: 0.05f));
                turnUpButton.onClick.Invoke();
                Assert.Equal(0.1f, AudioListener.volume);
                // Invoke runs the listener even though the close button is hidden, and the click
                // cancels the ad once.
                closeButton.onClick.Invoke();
                Assert.Equal(1, cancels);

                pause.RemovePauseReason(AdPauseReason.PhoneVolumeLowered);
                Assert.False(prompt.gameObject.activeSelf);

                // A standard ad never shows it, and with no ad it is hidden.
                playerFake.Set(nameof(IPlaybackController.AudioAd), RuleTests.Ad(2000, 3600000, volumeThreshold: 0.42f));
                pause.AddPauseReason(AdPauseReason.PhoneVolumeLowered);
                Assert.False(prompt.gameObject.activeSelf);
                playerFake.Set(nameof(IPlaybackController.AudioAd), RuleTests.Ad(4001, 4001, volumeThreshold: 0.42f));
                pause.AddPauseReason(AdPauseReason.PhoneMuted);
                Assert.True(prompt.gameObject.activeSelf);
                playerFake.Set(nameof(IPlaybackController.AudioAd), null);
                // PhoneVolumeLowered is still held here, so the prompt hides because there is no
                // ad, not because the reasons are gone.
                pause.RemovePauseReason(AdPauseReason.PhoneMuted);
                Assert.False(prompt.gameObject.activeSelf);
            }
            finally
            {
                // Restores the volume that the turn-up clicks changed.
                AudioListener.volume = 1f;
            }
        }

        [Fact]
        public void BannerCountdownLeavesOutPausedTimeAndStopsAtItsMinimum()
        {
            var host = RuleTests.FreshEngine();
            // The countdown's private fields are filled by name, and the banner is given the
            // countdown, so the animation service reaches the text and fill through the banner.
            var countdown = Part<CalroraCountdown>(host, "Countdown");
            var fill = Part<Image>(host, "CountdownFill");
            var text = Part<Text>(host, "CountdownText");
            EngineHost.SetField(countdown, "fillImage", fill);
            EngineHost.SetField(countdown, "countdownText", text);
            var banner = Part<SlotBanner>(host, "Banner");
            EngineHost.SetField(banner, "countdown", countdown);
            var pause = new PauseController();
            var animation = new BannerAnimationService(new EditorOsPlugin(), host, pause);

            // Values that cannot run leave the animation off.
            animation.Animate(banner, MediaType.Image, 0, 0, 0, 10, 2);
            Assert.False(animation.Active);

            // 15 s left of a 30 s bar, 10 s on the counter.
            animation.Animate(banner, MediaType.Image, 30000, 15000, 3000, 10, 2);
            Assert.Equal("10", text.text);
            // 15000 / 30000 gives the 0.5 fill, and the counter starts at 10.
            Assert.Equal(0.5f, fill.fillAmount);
            EngineHost.RunFor(1f);
            Assert.Equal("9", text.text);

            pause.AddPauseReason(AdPauseReason.PauseMethodCalled);
            // A short run lets the pause take effect before the fill is sampled, so the held value
            // is a settled one.
            EngineHost.RunFor(0.2f);
            var heldFill = fill.fillAmount;
            // Two paused seconds move neither the counter nor the bar.
            EngineHost.RunFor(2f);
            Assert.Equal("9", text.text);
            Assert.Equal(heldFill, fill.fillAmount);
            pause.RemovePauseReason(AdPauseReason.PauseMethodCalled);
            EngineHost.RunFor(1f);

            // About 2 s have run unpaused: 8 on the counter and 13 s of 30 on the bar.
            Assert.Equal("8", text.text);
            // 13 / 30 is about 0.433, and the range allows for frame timing.
            Assert.InRange(fill.fillAmount, 0.41f, 0.45f);

            // New values re-base the running animation; neither value goes below its minimum.
            animation.Animate(banner, MediaType.Image, 30000, 3500, 3000, 2, 1);
            Assert.Equal("2", text.text);
            EngineHost.RunFor(2f);
            Assert.Equal("1", text.text);
            Assert.Equal(0.1f, fill.fillAmount);

            animation.Stop();
            Assert.False(animation.Active);
        }

        private static CalroraUnmutePrompt Prompt(MonoBehaviour host, out Text promptText, out Button turnUpButton, out Button closeButton)
        {
            // The prompt object stays inactive while its private fields are set, because Unity
            // defers Awake until activation. The component therefore wakes with its text and
            // buttons in place.
            var promptObject = new GameObject("UnmutePrompt");
            promptObject.transform.SetParent(host.transform);
            promptObject.SetActive(false);
            var prompt = promptObject.AddComponent<CalroraUnmutePrompt>();
            promptText = Part<Text>(host, "UnmutePromptText");
            turnUpButton = Part<Button>(host, "TurnUpVolumeButton");
            closeButton = Part<Button>(host, "UnmutePromptCloseButton");
            EngineHost.SetField(prompt, "promptText", promptText);
            EngineHost.SetField(prompt, "increaseVolumeButtonText", Part<Text>(host, "TurnUpVolumeButtonText"));
            EngineHost.SetField(prompt, "stopAdButtonText", Part<Text>(host, "UnmutePromptCloseButtonText"));
            EngineHost.SetField(prompt, "increaseVolumeButton", turnUpButton);
            EngineHost.SetField(prompt, "closeButton", closeButton);
            promptObject.SetActive(true);
            return prompt;
        }

        /// <summary>
        /// A new object under the host with one component.
        /// </summary>
        private static T Part<T>(MonoBehaviour host, string name) where T : Component
        {
            var part = new GameObject(name);
            part.transform.SetParent(host.transform);
            return part.AddComponent<T>();
        }

        /// <summary>
        /// A banner slot that only holds its countdown.
        /// </summary>
        internal class SlotBanner : Banner
        {
            /// <summary>
            /// Every override is empty, so the test sees only the countdown that
            /// BannerAnimationService drives through the banner's countdown field.
            /// </summary>
            public override void Show(Texture2D bannerTexture, string reportAdButtonString = null)
            {
            }

            public override void Hide()
            {
            }

            public override void ShowSkipButton()
            {
            }

            public override void ShowMuteButton()
            {
            }

            public override void ShowUnmuteButton()
            {
            }

            public override void ShowCountdownTimer()
            {
            }
        }
    }
}
