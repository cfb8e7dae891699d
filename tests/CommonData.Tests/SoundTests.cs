/*
 * Tests generating, enveloping, writing and reading an AggregateSound. Input WAV files are built
 * by hand with WriteWav, and samples are read back with Sample. The first test generates one
 * impulse per channel, applies the envelope, writes the sound to a temporary file and checks that
 * the parameters and raw bytes read back match. The other two tests feed hand-built PCM files to
 * Read. They check the conversion to 44100 Hz 16-bit stereo, the truncation of long input and the
 * error codes for unsupported formats.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ralvidor.CommonData;
using Ralvidor.CommonData.Audio;
using Xunit;
using ImpulseParameters = Ralvidor.ERP.ImpulseParameters;
using ImpulseType = Ralvidor.ERP.ImpulseType;

namespace CommonData.Tests
{
	public class SoundTests
	{
		/// <summary>
		/// Reads one 16-bit sample from a stereo 16-bit buffer that begins with
		/// Wave.StandardRawHeaderSize header bytes. Frames take 4 bytes and channels 2, so frame 10
		/// of channel 1 starts 42 bytes after the header.
		/// </summary>
		static short Sample(byte[] wav, int frame, int channel)
		{
			int i = Wave.StandardRawHeaderSize + frame * 4 + channel * 2;
			// The low byte comes first, and the cast to short turns values above 32767 negative:
			// bytes 0x00, 0x80 give -32768.
			return (short)(wav[i] | (wav[i + 1] << 8));
		}

		// A PCM file with an extra chunk between "fmt " and "data".
		static string WriteWav(int pcm, int channels, int rate, int bits, byte[] data)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			// The RIFF size counts everything after this field: 4 for WAVE, 24 for the fmt chunk
			// and 8 for the data header (36 in all), plus the 12-byte LIST chunk and the data.
			w.Write(36 + 12 + data.Length);
			w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			w.Write(16);
			w.Write((short)pcm);
			w.Write((short)channels);
			w.Write(rate);
			// Byte rate and block align follow from the arguments; one 8-bit channel at 22050 Hz
			// gives 22050 and 1.
			w.Write(rate * channels * bits / 8);
			w.Write((short)(channels * bits / 8));
			w.Write((short)bits);
			// The LIST chunk with its 4 payload bytes sits between fmt and data, so these tests
			// pass only if Read finds the data chunk past it.
			w.Write(Encoding.ASCII.GetBytes("LIST"));
			w.Write(4);
			w.Write(Encoding.ASCII.GetBytes("abcd"));
			w.Write(Encoding.ASCII.GetBytes("data"));
			w.Write(data.Length);
			w.Write(data);
			// GetTempFileName creates the file and WriteAllBytes overwrites it; each caller
			// deletes it after reading.
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, ms.ToArray());
			return file;
		}

		[Fact]
		public void AggregateSound_GeneratesEnvelopesWritesAndReadsBack()
		{
			var sound = new AggregateSound();
			sound.Imp[0] = new ImpulseParameters(ImpulseType.Sine) { Length = 100, Frequency = 441 };
			sound.Imp[0].SlopeNodes.Add(new SlopeNode(500, 0));
			// The square on the right has AmplitudeLevel 50, and the envelope assertion below
			// expects its full-scale 32767 to come out as 16383.
			sound.Imp[1] = new ImpulseParameters(ImpulseType.Square) { Length = 50, Frequency = 441, Plato = 1, AmplitudeLevel = 50 };
			sound.Generate(false);
			sound.Envelope(false);

			Assert.False(sound.Mono);
			// The sound is 4410 stereo frames of 4 bytes each.
			Assert.Equal(4410 * 4, sound.wave.SoundDataSize);
			byte[] raw = sound.wave.byWaveDataOriginal, env = sound.wave.byWaveDataEnveloped;
			// Frame 10 of a 100-frame sine period sits at phase 2π·10/100; the sample is that sine
			// scaled by 32768 and truncated to short.
			Assert.Equal((short)(32768 * Math.Sin(2 * Math.PI * 10 / 100)), Sample(raw, 10, 0));
			// The right channel is 32767 at frame 120 but 0 at frames 170 and 3000, so the
			// square's output ends somewhere between 120 and 170.
			Assert.Equal(32767, Sample(raw, 120, 1));
			Assert.Equal(0, Sample(raw, 170, 1));
			Assert.Equal(0, Sample(raw, 3000, 1));
			// The left envelope rises from 0 to full at the node half way, then falls back to 0.
			Assert.InRange(Sample(env, 1103, 0), 0.49 * Sample(raw, 1103, 0), 0.51 * Sample(raw, 1103, 0));
			Assert.InRange(Sample(env, 2210, 0), 0.99 * Sample(raw, 2210, 0), Sample(raw, 2210, 0));
			// The right envelope halves the square's raw 32767 to 16383.
			Assert.Equal(16383, Sample(env, 120, 1));

			string file = Path.GetTempFileName();
			// After the round trip, Read must restore both impulses and the original raw bytes.
			sound.Write(file, 0);
			var back = new AggregateSound();
			back.Read(file);
			File.Delete(file);
			Assert.True(sound.Imp[0].Equals(back.Imp[0]));
			Assert.True(sound.Imp[1].Equals(back.Imp[1]));
			Assert.Equal(raw, back.wave.byWaveDataOriginal);
		}

		[Fact]
		public void Read_ConvertsMonoEightBitToStereoSixteenBitAndDerivesTheImpulse()
		{
			// The input is 2205 bytes of unsigned 8-bit mono, where 128 is the midpoint. Every
			// byte except 1 and 2 is silence; byte 1 lies 64 above the midpoint and byte 2 lies 64
			// below.
			var data = new byte[2205];
			data[1] = 192;
			data[2] = 64;
			for (int i = 3; i < data.Length; i++)
				data[i] = 128;
			data[0] = 128;
			string file = WriteWav(1, 1, 22050, 8, data);
			var sound = new AggregateSound();
			sound.Read(file);
			File.Delete(file);

			// Each input byte becomes two stereo 16-bit frames of 4 bytes, so 2205 bytes grow to
			// 2205·8.
			Assert.Equal(2205 * 8, sound.wave.SoundDataSize);
			Assert.Equal(44100, sound.wave.SamplingRate);
			Assert.Equal(2, sound.wave.ChannelNumber);
			// Each input sample becomes two frames, the first repeating the previous sample and the
			// second half way to the new one.
			short[] left = Enumerable.Range(0, 6).Select(f => Sample(sound.wave.byWaveDataOriginal, f, 0)).ToArray();
			// Trace: byte 0 (128) gives frames 0 and 1 of 0. Byte 1 (+64, or 16384) gives frame 2
			// repeating 0 and frame 3 half way, 8192. Byte 2 (-16384) gives frame 4 repeating
			// 16384 and frame 5 half way, 0.
			Assert.Equal(new short[] { 0, 0, 0, 8192, 16384, 0 }, left);
			// The mono sample is copied to the right channel.
			Assert.Equal(8192, Sample(sound.wave.byWaveDataOriginal, 3, 1));
			Assert.False(sound.Truncated);
			Assert.Equal(ImpulseType.None, sound.Imp[0].Shape);
			Assert.Equal(100, sound.Imp[0].Length);
		}

		[Fact]
		public void Read_TruncatesLongSoundsAndRejectsUnsupportedFormats()
		{
			// The input is 1.5 s of stereo 16-bit silence at 44100 Hz; Read keeps 44100 frames of
			// 4 bytes and sets Truncated.
			string file = WriteWav(1, 2, 44100, 16, new byte[44100 * 4 * 3 / 2]);
			var sound = new AggregateSound();
			sound.Read(file);
			File.Delete(file);
			Assert.True(sound.Truncated);
			Assert.Equal(44100 * 4, sound.wave.SoundDataSize);

			// Writes a mono 16-bit file with the given format tag and rate, expects Read to throw,
			// and returns the code stored in the exception's Data under
			// EegConst.ExceptionData_Code.
			int Code(int pcm, int rate)
			{
				string bad = WriteWav(pcm, 1, rate, 16, new byte[100]);
				Exception e = Assert.ThrowsAny<Exception>(() => new AggregateSound().Read(bad));
				File.Delete(bad);
				return (int)e.Data[EegConst.ExceptionData_Code];
			}
			// Format tag 3 and a rate of 8000 Hz are each rejected with their own code.
			Assert.Equal(0x00060000, Code(3, 44100));
			Assert.Equal(0x00070000, Code(1, 8000));
		}
	}
}
