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
		static SynthUtil _synUtil = new GameObject("SynthUtil").AddComponent<SynthUtil>();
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
	}
}
