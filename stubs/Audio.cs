// Stand-in for the Unity engine: audio clips decoded from ogg (NVorbis), sources whose play position runs
// with game time and pitch, and the spectrum of what plays (FftSharp). No sound is output.
using System;

namespace UnityEngine
{
	public enum FFTWindow { Rectangular }

	public static class AudioSettings
	{
		/// <summary>
		/// A fixed 44100 here, where Unity reports the output device's rate.
		/// </summary>
		public static int outputSampleRate = 44100;
	}

	public sealed class AudioClip : Object
	{
		internal float[][] data;

		public int frequency { get; internal set; }
		public int channels { get { return data.Length; } }
		public int samples { get { return data[0].Length; } }
		public float length { get { return (float)samples / frequency; } }

		internal static AudioClip FromOgg(string _path, string _name)
		{
			using (NVorbis.VorbisReader reader = new NVorbis.VorbisReader(_path))
			{
				int channels = reader.Channels;
				float[] interleaved = new float[reader.TotalSamples * channels];
				int read = 0, n;
				while (read < interleaved.Length && (n = reader.ReadSamples(interleaved, read, interleaved.Length - read)) > 0) read += n;

				AudioClip clip = new AudioClip { name = _name, frequency = reader.SampleRate, data = new float[channels][] };
				for (int c = 0; c < channels; c++)
				{
					clip.data[c] = new float[read / channels];
					for (int i = 0; i < clip.data[c].Length; i++) clip.data[c][i] = interleaved[i * channels + c];
				}
				return clip;
			}
		}
	}

	public sealed class AudioSource : Behaviour
	{
		AudioClip current;
		double position;

		public float volume = 1;
		public float pitch = 1;
		public bool loop;
		public bool playOnAwake = true;
		public bool isPlaying { get; private set; }

		public AudioClip clip
		{
			get { return current; }
			set { current = value; isPlaying = false; position = 0; }
		}

		public int timeSamples
		{
			get { return (int)position; }
			set { position = current == null ? 0 : Math.Clamp(value, 0, current.samples - 1); }
		}

		public float time
		{
			get { return current == null ? 0 : (float)(position / current.frequency); }
			set { timeSamples = current == null ? 0 : (int)(value * current.frequency); }
		}

		public void Play() { isPlaying = current != null; }

		public void Stop() { isPlaying = false; position = 0; }

		internal override void OnAwake()
		{
			Engine.audioSources.Add(this);
			if (playOnAwake) Play();
		}

		internal void Advance(float _deltaTime)
		{
			if (!isPlaying) return;
			position += _deltaTime * pitch * current.frequency;
			if (position < current.samples) return;
			if (loop) position %= current.samples;
			else Stop();
		}

		// magnitudes of the last 2 x n samples played, n bins from 0 to half the clip's rate
		public void GetSpectrumData(float[] _samples, int _channel, FFTWindow _window)
		{
			// Any array length is taken here; Unity wants a power of two from 64 to 8192.
			Array.Clear(_samples, 0, _samples.Length);
			if (!isPlaying) return;

			int size = 2 * _samples.Length, end = timeSamples;
			float[] data = current.data[Math.Min(_channel, current.channels - 1)];
			double[] signal = new double[size];
			for (int i = 0; i < size; i++)
			{
				int index = end - size + i;
				if (index < 0 && loop) index += data.Length;
				if (index >= 0 && index < data.Length) signal[i] = data[index] * volume;
			}

			System.Numerics.Complex[] bins = FftSharp.FFT.Forward(signal);
			for (int k = 0; k < _samples.Length; k++) _samples[k] = (float)(bins[k].Magnitude / size);
		}
	}
}
