// Stand-in for the WASAPI output device with Prepare and Play(milliseconds) that the program
// plays its sounds on (no NAudio version has these members): it consumes the provider's samples
// in real time, one latency period at a time, and sends them nowhere.
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace NAudio.Output
{
	public class WasapiOut : IWavePlayer
	{
		private readonly int latency;
		private IWaveProvider source;
		private byte[] buffer;
		private int buffered;

		/// <param name="shareMode">shared or exclusive use of the device</param>
		/// <param name="useEventSync">false for push mode</param>
		/// <param name="latency">buffer length in milliseconds</param>
		public WasapiOut(AudioClientShareMode shareMode, bool useEventSync, int latency)
		{
			this.latency = latency;
			Volume = 1f;
		}

		public PlaybackState PlaybackState { get; private set; }

		public float Volume { get; set; }

		public event EventHandler<StoppedEventArgs> PlaybackStopped;

		public void Init(IWaveProvider waveProvider)
		{
			source = waveProvider;
			buffer = new byte[(int)BytesFor(latency)];
		}

		/// <summary>
		/// Fills the first buffer, so playing starts without waiting for the source.
		/// </summary>
		public void Prepare()
		{
			buffered = source.Read(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Plays for the given time and stops: every latency period the next buffer of samples is
		/// taken from the source; past its end the device plays silence.
		/// </summary>
		public void Play(int milliseconds)
		{
			PlaybackState = PlaybackState.Playing;
			var clock = Stopwatch.StartNew();
			long consumed = buffered;
			long total = BytesFor(milliseconds);
			while (clock.ElapsedMilliseconds < milliseconds && PlaybackState == PlaybackState.Playing)
			{
				Thread.Sleep(Math.Max(1, Math.Min(latency, milliseconds - (int)clock.ElapsedMilliseconds)));
				long due = Math.Min(total, BytesFor((int)clock.ElapsedMilliseconds + latency));
				while (consumed < due)
				{
					int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, due - consumed));
					if (read == 0)
						break;
					consumed += read;
				}
			}
			Stop();
		}

		/// <summary>
		/// Plays on a pool thread until Stop is called.
		/// </summary>
		public void Play()
		{
			ThreadPool.QueueUserWorkItem(x => Play(int.MaxValue));
		}

		public void Pause()
		{
			PlaybackState = PlaybackState.Paused;
		}

		public void Stop()
		{
			if (PlaybackState == PlaybackState.Stopped)
				return;
			PlaybackState = PlaybackState.Stopped;
			if (PlaybackStopped != null)
				PlaybackStopped(this, new StoppedEventArgs(null));
		}

		public void Dispose()
		{
			Stop();
			source = null;
		}

		private long BytesFor(int milliseconds)
		{
			WaveFormat format = source.WaveFormat;
			return (long)format.AverageBytesPerSecond * milliseconds / 1000 / format.BlockAlign * format.BlockAlign;
		}
	}
}
