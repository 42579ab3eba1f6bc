// Stand-in for the CSharpSynth library: StreamSynthesizer plays every program as one built-in sine
// tone (no instrument bank), one voice per channel and note, up to the voice limit. The other
// namespaces exist only because the scripts import them.
using System;
using System.Collections.Generic;

namespace CSharpSynth.Synthesis
{
    public class StreamSynthesizer
    {
        private class Voice
        {
            public int channel;
            public int note;
            public float amplitude;
            public double phase;
            public double step;
            public float release = -1f; // remaining release gain, -1 while the note is held
        }

        private const float ReleaseSeconds = 0.1f;
        private readonly List<Voice> voices = new List<Voice>();

        public int SampleRate { get; private set; }
        public int Channels { get; private set; }
        public int BufferSize { get; private set; }
        public int MaxPolyphony { get; private set; }
        public string BankPath { get; private set; }

        public StreamSynthesizer(int sampleRate, int audioChannels, int bufferSize, int maxpoly)
        {
            SampleRate = sampleRate;
            Channels = audioChannels;
            BufferSize = bufferSize;
            MaxPolyphony = maxpoly;
        }

        /// <summary>
        /// This only stores the path and reads nothing. CSharpSynth's StreamSynthesizer loads its
        /// instrument bank from this file, so here a wrong or missing path raises no error.
        /// </summary>
        public void LoadBank(string bankFile)
        {
            BankPath = bankFile;
        }

        public void NoteOn(int channel, int note, int velocity, int program)
        {
            lock (voices)
            {
                voices.RemoveAll(v => v.channel == channel && v.note == note);
                if (voices.Count > 0 && voices.Count >= MaxPolyphony)
                    voices.RemoveAt(0);
                Voice voice = new Voice();
                voice.channel = channel;
                voice.note = note;
                voice.amplitude = 0.3f * Math.Clamp(velocity, 0, 127) / 127f;
                voice.step = 2 * Math.PI * 440.0 * Math.Pow(2, (note - 69) / 12.0) / SampleRate;
                voices.Add(voice);
            }
        }

        public void NoteOff(int channel, int note)
        {
            lock (voices)
            {
                foreach (Voice v in voices)
                    if (v.channel == channel && v.note == note && v.release < 0)
                        v.release = 1f;
            }
        }

        public void NoteOffAll(bool immediate)
        {
            lock (voices)
            {
                if (immediate)
                    voices.Clear();
                else
                    foreach (Voice v in voices)
                        if (v.release < 0)
                            v.release = 1f;
            }
        }

        // Fills the whole buffer with interleaved frames of Channels samples in [-1, 1].
        public void GetNext(float[] buffer)
        {
            Array.Clear(buffer, 0, buffer.Length);
            int channels = Math.Max(1, Channels);
            float releaseStep = 1f / (ReleaseSeconds * SampleRate);
            lock (voices)
            {
                foreach (Voice v in voices)
                {
                    for (int i = 0; i + channels <= buffer.Length && v.release != 0; i += channels)
                    {
                        float gain = v.release < 0 ? 1f : v.release;
                        float sample = (float)(Math.Sin(v.phase) * v.amplitude * gain);
                        for (int c = 0; c < channels; c++)
                            buffer[i + c] += sample;
                        v.phase = (v.phase + v.step) % (2 * Math.PI);
                        if (v.release >= 0)
                            v.release = Math.Max(0f, v.release - releaseStep);
                    }
                }
                voices.RemoveAll(v => v.release == 0);
            }
        }
    }
}

namespace CSharpSynth.Midi { internal class Placeholder { } }
namespace CSharpSynth.Sequencer { internal class Placeholder { } }
namespace CSharpSynth.Sequencing { internal class Placeholder { } }
namespace CSharpSynth.Timing { internal class Placeholder { } }
namespace CSharpSynth.Effects { internal class Placeholder { } }
