/*
 * Plays metronome clicks on a SynthUtil as coroutines, which the caller must start with
 * StartCoroutine. PlayGuideBeat gives a fixed number of clicks. PlayGuideBeatInfinite keeps
 * clicking until the coroutine is stopped, and isPlayFinished pauses it. StopBeat silences every
 * note on the synthesizer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RenteVio{
	/// <summary>
	/// 节拍器 guides teach and guide the player
	/// </summary>
	public class Metronome{
		private int NoteKey;
		private SynthUtil _synUtil;
		public bool isPlayFinished = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenteVio.Metronome"/> class.
		/// </summary>
		/// <param name="synUtil">Syn util.</param>
		public Metronome(SynthUtil synUtil){
			_synUtil = synUtil;
			NoteKey = 65;
		}

		/// <summary>
		/// 播放节拍.As the name says.No annotation is required.
		/// </summary>
		/// <returns>The guide beat.</returns>
		/// <param name="beatsPerMinute">Beats per minute.</param>
		/// <param name="beats">Beats.</param>
		public IEnumerator PlayGuideBeat(int beatsPerMinute = 72,int beats = 8){
			// At the default 72 beats per minute the clicks are 60/72 ≈ 0.83 s apart. Each note is
			// switched off right after it is switched on.
			float interval = 60.0f/beatsPerMinute;
			for(int i = 0;i < beats;i++){
				_synUtil.NoteOn(NoteKey,100,115,3);
				_synUtil.NoteOff(NoteKey,3);
				yield return new WaitForSeconds(interval);
			}
		}
		/// <summary>
		/// Gets the finish state.get true for the state of playing finish
		/// </summary>
		/// <returns><c>true</c>, if finish state was gotten, <c>false</c> otherwise.</returns>
		public bool GetFinishState(){
			return isPlayFinished;
		}
		/// <summary>
		/// Plaies the guide beat infinite.as the name say
		/// </summary>
		/// <returns>The guide beat infinite.</returns>
		/// <param name="interval">Interval.</param>
		public IEnumerator PlayGuideBeatInfinite(int interval = 667){
			isPlayFinished = false;
			while(true){
				float time0 = Time.realtimeSinceStartup;
				_synUtil.NoteOn(NoteKey,100,115,3);
				yield return new WaitForSeconds(0.2f);
				_synUtil.NoteOff(NoteKey,3);
				float time1 = Time.realtimeSinceStartup;
				// The 0.2 s note plus this wait make up the period. With the default 667 ms the
				// loop waits 0.437 s more, so it clicks about every 0.64 s.
				float sec = interval/1000f-0.23f;
				yield return new WaitForSeconds(sec);
				// Setting isPlayFinished to true holds the loop here, checking every 5 ms.
				// Clicking resumes once it turns false again.
				while(isPlayFinished){
					//守护协程禁止在此结束
					yield return new WaitForSeconds(0.005f);
				}
			}
		}
		
		/// <summary>
		/// Stops the beat.hint my name
		/// </summary>
		public void StopBeat(){
			_synUtil.NoteOffAll();
		}
	}
}
