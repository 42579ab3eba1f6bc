// Stand-in for Unity's audio: AudioClip (length read from the WAV or MP3 data), AudioSource (play state and a
// time that follows the real clock, no sound), AudioSettings.dspTime.
using System;

namespace UnityEngine
{
    public static class AudioSettings
    {
        public static double dspTime { get { return Runtime.clock.Elapsed.TotalSeconds; } }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        // ext: ".wav" or ".mp3"; anything else gives an empty clip.
        internal static AudioClip FromBytes(string name, byte[] b, string ext)
        {
            double len = 0;
            try
            {
                len = ext == ".wav" ? WavLength(b) : ext == ".mp3" ? Mp3Length(b) : 0;
            }
            catch (IndexOutOfRangeException)
            {
            }
            return new AudioClip(name, (float)len);
        }

        static double WavLength(byte[] b)
        {
            int byteRate = 0;
            for (int i = 12; i + 8 <= b.Length; )
            {
                string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
                int size = BitConverter.ToInt32(b, i + 4);
                if (id == "fmt ")
                    byteRate = BitConverter.ToInt32(b, i + 16);
                if (id == "data")
                    return byteRate == 0 ? 0 : Math.Min(size, b.Length - i - 8) / (double)byteRate;
                i += 8 + size + (size & 1);
            }
            return 0;
        }

        static readonly int[] Rates1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] Rates2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        static readonly int[] SampleRates = { 44100, 48000, 32000 };

        // Sums the durations of the MPEG layer III frames found after any ID3v2 tag.
        static double Mp3Length(byte[] b)
        {
            int i = 0;
            if (b.Length > 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3')
                i = 10 + ((b[6] & 0x7f) << 21 | (b[7] & 0x7f) << 14 | (b[8] & 0x7f) << 7 | (b[9] & 0x7f));
            double seconds = 0;
            while (i + 4 <= b.Length)
            {
                int version = (b[i + 1] >> 3) & 3, layer = (b[i + 1] >> 1) & 3;
                int bitrate = b[i + 2] >> 4, rate = (b[i + 2] >> 2) & 3, pad = (b[i + 2] >> 1) & 1;
                if (b[i] != 0xFF || (b[i + 1] & 0xE0) != 0xE0 || version == 1 || layer != 1 || bitrate == 0 || bitrate == 15 || rate == 3)
                {
                    i++;
                    continue;
                }
                int hz = SampleRates[rate] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
                int kbps = (version == 3 ? Rates1 : Rates2)[bitrate];
                int samples = version == 3 ? 1152 : 576;
                seconds += samples / (double)hz;
                i += samples / 8 * kbps * 1000 / hz + pad;
            }
            return seconds;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        bool paused;
        float position;
        double since;

        public AudioClip clip { get; set; }
        public bool mute { get; set; }

        static double Now { get { return AudioSettings.dspTime; } }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return playing;
            }
        }

        // Seconds into the clip; advances with the clock while playing and stops at the clip's end.
        public float time
        {
            get
            {
                Refresh();
                return playing ? Math.Max(0f, position + (float)(Now - since)) : position;
            }
            set
            {
                position = value;
                since = Now;
            }
        }

        void Refresh()
        {
            if (!playing || clip == null)
                return;
            float t = position + (float)(Now - since);
            if (t < clip.length)
                return;
            playing = false;
            position = 0;
        }

        public void Play()
        {
            if (clip == null)
                return;
            if (playing)
                position = 0;
            playing = true;
            paused = false;
            since = Now;
        }

        // Plays after the given seconds: playing from now on, its time held at the start until then.
        public void PlayDelayed(float delay)
        {
            Play();
            since = Now + delay;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            position = time;
            playing = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused)
                return;
            paused = false;
            playing = true;
            since = Now;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0;
        }
    }
}
