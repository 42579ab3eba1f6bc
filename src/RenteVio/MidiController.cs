/*
 * Groups the MIDI helpers. Every instance shares one static SynthUtil, so all metronomes built
 * here play through the same synthesizer.
 */
using CSharpSynth.Synthesis;
using UnityEngine;

namespace RenteVio{
	/// <summary>
	/// Midi 总控 all about Midi
	/// </summary>
	public class MidiController{
		static SynthUtil _synUtil = NewSynthUtil();
		/// <summary>
		/// The metronome.
		/// </summary>
		public Metronome metronome;
		/// <summary>
		/// Initializes a new instance of the <see cref="RenteVio.MidiController"/> class.
		/// </summary>
		public MidiController(){
			metronome = new Metronome(_synUtil);
		}

		// The SynthUtil's object, as every scene's: an AudioSource, so that the audio thread calls its OnAudioFilterRead,
		// and kept across scene loads, as the static field holds it.
		static SynthUtil NewSynthUtil(){
			GameObject go = new GameObject("SynthUtil", typeof(AudioSource));
			GameObject.DontDestroyOnLoad(go);
			return go.AddComponent<SynthUtil>();
		}
	}
}
