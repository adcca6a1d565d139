// Stand-in for the Unity engine: audio clips, sources and the listener; no sound device, only state.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// This enum names four of Unity's audio types, with Unity's numbers; Unity's enum has more
    /// members, such as AIFF.
    /// </summary>
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// The clip keeps only the counts read from a WAV header and no sample data, so nothing
        /// like Unity's GetData can read audio back; clips come from FromWav, where Unity offers
        /// AudioClip.Create.
        /// </summary>
        private AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name;
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
        }

        /// <summary>Seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>Sample frames per channel.</summary>
        public int samples { get; }

        public int channels { get; }

        public int frequency { get; }

        /// <summary>Reads a RIFF/WAVE file's fmt and data chunks; null when the bytes are no readable WAV.</summary>
        internal static AudioClip FromWav(byte[] bytes, string name)
        {
            if (bytes == null || bytes.Length < 12 || Tag(bytes, 0) != "RIFF" || Tag(bytes, 8) != "WAVE")
            {
                return null;
            }

            int channels = 0, frequency = 0, blockAlign = 0;
            long dataSize = -1;
            for (long chunk = 12; chunk + 8 <= bytes.Length && dataSize < 0; )
            {
                var at = (int)chunk;
                var size = BitConverter.ToUInt32(bytes, at + 4);
                var body = at + 8;
                if (Tag(bytes, at) == "fmt " && size >= 16 && body + 16 <= bytes.Length)
                {
                    channels = BitConverter.ToUInt16(bytes, body + 2);
                    frequency = BitConverter.ToInt32(bytes, body + 4);
                    blockAlign = BitConverter.ToUInt16(bytes, body + 12);
                }
                else if (Tag(bytes, at) == "data")
                {
                    dataSize = Math.Min(size, bytes.Length - body);
                }

                chunk = body + (long)size + (size & 1);
            }

            if (channels <= 0 || frequency <= 0 || blockAlign <= 0 || dataSize < 0)
            {
                return null;
            }

            return new AudioClip(name, (int)(dataSize / blockAlign), channels, frequency);
        }

        private static string Tag(byte[] bytes, int at) => Encoding.ASCII.GetString(bytes, at, 4);
    }

    public static class AudioListener
    {
        private static bool paused;
        private static double pauseStart;
        private static double pausedTotal;

        /// <summary>
        /// This value is only stored and no source reads it, whereas Unity scales all output by it.
        /// </summary>
        public static float volume { get; set; } = 1f;

        /// <summary>Holds every source that does not ignore the listener's pause.</summary>
        public static bool pause
        {
            get => paused;
            set
            {
                if (value == paused)
                {
                    return;
                }

                if (value)
                {
                    pauseStart = Time.realtimeSinceStartup;
                }
                else
                {
                    pausedTotal += Time.realtimeSinceStartup - pauseStart;
                }

                paused = value;
            }
        }

        /// <summary>Real seconds during which the listener was not paused.</summary>
        internal static double RunningClock
        {
            get
            {
                double now = Time.realtimeSinceStartup;
                return now - pausedTotal - (paused ? now - pauseStart : 0);
            }
        }
    }

    /// <summary>
    /// Keeps a player's state: it plays from Play until Stop or Pause, or until its clip's length
    /// of real time has gone by (paused time not counted).
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private double playedBefore;
        private double runningSince = -1;
        private bool paused;

        public AudioClip clip { get; set; }

        public bool mute { get; set; }

        /// <summary>
        /// Volume, mute and the mixer group are only stored and change no playback state here; in
        /// Unity they shape what is heard.
        /// </summary>
        public float volume { get; set; } = 1f;

        public bool ignoreListenerPause { get; set; }

        public bool ignoreListenerVolume { get; set; }

        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => runningSince >= 0 && clip != null && Elapsed < clip.length;

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get => clip == null ? 0f : (float)Math.Min(Elapsed, clip.length);
            set
            {
                playedBefore = value;
                if (runningSince >= 0)
                {
                    runningSince = Clock;
                }
            }
        }

        private double Clock => ignoreListenerPause ? Time.realtimeSinceStartup : AudioListener.RunningClock;

        private double Elapsed => playedBefore + (runningSince >= 0 ? Clock - runningSince : 0);

        /// <summary>Starts the clip from the beginning, or goes on from where a Pause left it.</summary>
        public void Play()
        {
            if (!paused)
            {
                playedBefore = 0;
            }

            paused = false;
            runningSince = Clock;
        }

        public void Pause()
        {
            if (runningSince < 0)
            {
                return;
            }

            playedBefore = Elapsed;
            runningSince = -1;
            paused = true;
        }

        public void UnPause()
        {
            if (paused)
            {
                Play();
            }
        }

        public void Stop()
        {
            playedBefore = 0;
            runningSince = -1;
            paused = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup()
        {
        }
    }
}
