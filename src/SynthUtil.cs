/*
 * Wraps a CSharpSynth StreamSynthesizer as a singleton component. NoteOn and NoteOff push events
 * into it from game code, and Unity's audio thread pulls rendered samples from it in
 * OnAudioFilterRead. Awake must run before any note call, because it creates the synthesizer and
 * loads the GM bank. Note numbers are shifted per platform before they reach the synthesizer.
 */
using UnityEngine;
using System.IO;
using CSharpSynth.Synthesis;

public class SynthUtil : MonoBehaviour {

	//Array to Contain new sample data
	private float[] sampleBuffer;
	//Samples per second: Sample Rate to Synthesize MIDI note
	private static int _midiSampleRate = 44100; 
	//The Buffer Size of the Stream Synthesizer
	private int _bufferSize = 40960;
	//Store Our GM Bank Path
	private static string bankFilePath = "Synthesizer/GM Bank/gm";
	//Store the max ploy
	private static int _maxpoly = 40;
	//Our Stream Synthesizer
	private CSharpSynth.Synthesis.StreamSynthesizer _midiStreamSynthesizer;
	//Our Singleton
	public static SynthUtil _instance;

	public static SynthUtil Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType<SynthUtil>();
			}
			return _instance;
		}
	}

	void Awake()
	{
		if(_midiStreamSynthesizer == null)
		{
			sampleBuffer = new float[_bufferSize];
			if(Application.platform == RuntimePlatform.Android){
				// Output is one channel on Android and two elsewhere, at 44100 Hz in blocks of
				// 1024 with at most 40 voices.
				_midiStreamSynthesizer = new CSharpSynth.Synthesis.StreamSynthesizer(_midiSampleRate,1,1024,_maxpoly);
			}else{
				_midiStreamSynthesizer = new CSharpSynth.Synthesis.StreamSynthesizer(_midiSampleRate,2,1024,_maxpoly);
			}
			_midiStreamSynthesizer.LoadBank(bankFilePath);
			
			
		}
	}
	
	public StreamSynthesizer GetSynthesizer(){
		return _midiStreamSynthesizer;
	}
	
	#region Method to send a NoteOn event to the Stream Synthesizer 

	public void NoteOn(int midiNote,int midiNoteVolume =100, int midiInstrument = 1,int channal = 1)
	{
		if(Application.platform == RuntimePlatform.Android){
			// Android lowers the number by one and iPhone raises it by 20, so on iPhone 1 becomes
			// 21 and 88 becomes 108, the MIDI range of an 88-key piano. Other platforms pass the
			// number unchanged. NoteOff shifts the same way, so each off matches its on.
			midiNote--;
		}else if(Application.platform == RuntimePlatform.IPhonePlayer){
			midiNote += 20;
		}
		_midiStreamSynthesizer.NoteOn(channal,midiNote,midiNoteVolume,midiInstrument);
	}
	#endregion
	
	#region Method to send a NoteOff event to the Stream Synthesizer 

	public void NoteOff(int midiNote, int channal = 1)
	{
		if(Application.platform == RuntimePlatform.Android){
			midiNote--;
		}else if(Application.platform == RuntimePlatform.IPhonePlayer){
			midiNote += 20;
		}
		_midiStreamSynthesizer.NoteOff(channal,midiNote);
	}

	#endregion
	
	#region Method called when we want to NoteOff all Instruments 

	public void NoteOffAll()
	{
		_midiStreamSynthesizer.NoteOffAll(true);
	}
	#endregion
	
	#region Method called When Audio need an update
	
	void OnAudioFilterRead(float[] data, int channels)
	{
		//Make sure we are ready to play a tone or sound beforre we do so
		if(_midiStreamSynthesizer == null)
		{
			return;
		}
		
		//-Synthesize enough MIDI data to fill the Audio source's buffer
		if(sampleBuffer.Length != data.Length)
		{
			sampleBuffer = new float[data.Length];
		}
		_midiStreamSynthesizer.GetNext(sampleBuffer);
		
		//-Output the buffer in realtime on a different thread
		for (int i = 0; i < data.Length; i++)
		{
			// 4.0f/(2*2) equals 1, so each output sample becomes 2.5 times its previous value plus
			// the synthesized sample.
			data[i] += data[i] * 1.5f+ sampleBuffer[i] * 4.0f/(2*2);
		}
	}
	
	#endregion
	
	
}
