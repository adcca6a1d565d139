using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using AdServer;
using Calrora.Internal.Dtos;
using UnityEngine;
using Xunit;

namespace Calrora.Tests
{
    /// <summary>
    /// What the rule tests share. They run the plug-in's own classes in this process, so those that
    /// touch the engine stand-in's global state (PlayerPrefs, objects, frames, the backend setting)
    /// are all in the collection "Engine" and never run at the same time.
    /// </summary>
    internal static class RuleTests
    {
        private static GameObject host;

        /// <summary>
        /// A fresh engine state for one test: PlayerPrefs in a new empty file, the start kept from
        /// initialising the plug-in, the previous test's objects destroyed, and a new host object
        /// to run coroutines on.
        /// </summary>
        public static MonoBehaviour FreshEngine()
        {
            var folder = Directory.CreateTempSubdirectory("calrora-rules-").FullName;
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(folder, "playerprefs.json"));
            CalroraSettings.Instance.AutoInitializePlugin = false;
            if (host != null)
            {
                UnityEngine.Object.Destroy(host);
            }

            EngineHost.RunFrame();
            host = new GameObject("RuleTestHost");
            return host.AddComponent<Host>();
        }

        /// <summary>
        /// Runs frames until the condition holds, and fails the test if it does not in time.
        /// </summary>
        public static void RunUntil(Func<bool> condition, float seconds = 10)
        {
            Assert.True(EngineHost.RunUntil(condition, seconds), "The condition did not hold in time.");
        }

        /// <summary>
        /// Steps an enumerator that needs no frames (a web request's Send) until it ends.
        /// </summary>
        public static void Drain(IEnumerator enumerator)
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (enumerator.MoveNext())
            {
                Assert.True(DateTime.UtcNow < deadline, "The enumerator did not end in time.");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// An exception handler that only keeps what it is given.
        /// </summary>
        public static IExceptionHandler Recorder(List<Exception> recorded)
        {
            var handler = Fake.Of<IExceptionHandler>(out var fake);
            fake.On(nameof(IExceptionHandler.RecordException), exception =>
            {
                recorded.Add((Exception)exception[0]);
                return null;
            });
            return handler;
        }

        /// <summary>
        /// An ad of the given length whose skip and mute delays and volume threshold are as given.
        /// </summary>
        public static AudioAd Ad(long skipMs, long muteMs, float volumeThreshold = 0, long durationMs = 4000)
        {
            var dto = new AdDto
            {
                id = "ad-1",
                ecpm = new EcpmDto { value = 2500000, currency = "USD" },
                tracking_events = new TrackingEventsDto(),
                creative = new AdCreativeDto { duration = durationMs, tracking_events = new AudioTrackingEventsDto() },
                features = new AdFeaturesDto
                {
                    skip = new AdFeaturesSkipDto { delay = new TimeDto { time = skipMs, unit = "ms" } },
                    mute = new AdFeaturesMuteDto { delay = new TimeDto { time = muteMs, unit = "ms" } },
                    playback = new AdFeaturesPlaybackDto { volume_threshold = volumeThreshold }
                }
            };
            return new AudioAd(dto, AudioTypeSelected.Rewarded, null, null, "unit", false);
        }

        private class Host : MonoBehaviour
        {
        }
    }

    /// <summary>
    /// The backend stand-in, with the plug-in's backend hosts sent to it. It starts and stops with
    /// no synchronization context, since the engine's frame context would hold its awaits until a
    /// frame that never comes.
    /// </summary>
    internal sealed class Backend : IDisposable
    {
        public readonly AdServerHost Server = OffFrames(() => AdServerHost.Start(0));

        public Backend() => Environment.SetEnvironmentVariable("CALRORA_BACKEND_URL", Server.BaseUrl);

        public string Url => Server.BaseUrl;

        public void Dispose() => OffFrames(() =>
        {
            Server.Dispose();
            return Server;
        });

        private static T OffFrames<T>(Func<T> call)
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return call();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }

    /// <summary>
    /// Collects the engine's log lines while it lives.
    /// </summary>
    internal sealed class LogLines : IDisposable
    {
        private readonly List<string> lines = new List<string>();

        public LogLines() => EngineHost.Log += Add;

        public string[] All
        {
            get { lock (lines) return lines.ToArray(); }
        }

        private void Add(string line)
        {
            lock (lines) lines.Add(line);
        }

        public void Dispose() => EngineHost.Log -= Add;
    }

    /// <summary>
    /// A stand-in for any interface of the plug-in: a member answers from On, a property getter
    /// gives what Set put there, an event keeps its handlers for Event, and anything else gives
    /// its type's default.
    /// </summary>
    public class Fake : DispatchProxy
    {
        private readonly Dictionary<string, Func<object[], object>> answers = new Dictionary<string, Func<object[], object>>();
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly Dictionary<string, Delegate> events = new Dictionary<string, Delegate>();

        public static T Of<T>(out Fake fake) where T : class
        {
            var proxy = Create<T, Fake>();
            fake = (Fake)(object)proxy;
            return proxy;
        }

        public static T Of<T>() where T : class => Of<T>(out _);

        public Fake On(string member, Func<object[], object> answer)
        {
            answers[member] = answer;
            return this;
        }

        public void Set(string property, object value) => properties[property] = value;

        /// <summary>
        /// The handlers attached to the event and not detached, or null.
        /// </summary>
        public T Event<T>(string name) where T : Delegate => (T)events.GetValueOrDefault(name);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (answers.TryGetValue(method.Name, out var answer))
            {
                return answer(args);
            }

            if (method.Name.StartsWith("add_") || method.Name.StartsWith("remove_"))
            {
                var name = method.Name.Substring(method.Name.IndexOf('_') + 1);
                var handlers = events.GetValueOrDefault(name);
                events[name] = method.Name.StartsWith("add_") ? Delegate.Combine(handlers, (Delegate)args[0]) : Delegate.Remove(handlers, (Delegate)args[0]);
                return null;
            }

            if (method.Name.StartsWith("get_") && properties.GetValueOrDefault(method.Name.Substring(4)) is object value)
            {
                return value;
            }

            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
