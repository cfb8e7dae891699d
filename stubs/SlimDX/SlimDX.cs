// Stand-in for SlimDX (SlimDX, SlimDX.Multimedia, SlimDX.XAudio2): the wave stream and audio buffer
// types the program builds; nothing plays them.
using System;
using System.IO;
using System.Text;

namespace SlimDX
{
	public struct Color4
	{
	}
}

namespace SlimDX.Multimedia
{
	public class WaveFormat
	{
	}

	/// <summary>
	/// The sample data of a RIFF WAV file.
	/// </summary>
	public class WaveStream : MemoryStream
	{
		public WaveStream(Stream stream)
		{
			var reader = new BinaryReader(stream);
			reader.ReadBytes(12); // "RIFF", size, "WAVE"
			while (stream.Position < stream.Length)
			{
				string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
				int size = reader.ReadInt32();
				byte[] chunk = reader.ReadBytes(size + (size & 1));
				if (id == "fmt ")
					Format = new WaveFormat();
				else if (id == "data")
				{
					Write(chunk, 0, size);
					Position = 0;
					break;
				}
			}
		}

		public WaveFormat Format { get; private set; }
	}
}

namespace SlimDX.XAudio2
{
	[Flags]
	public enum BufferFlags
	{
		EndOfStream = 0x40
	}

	public class AudioBuffer
	{
		public Stream AudioData { get; set; }

		public int AudioBytes { get; set; }

		public BufferFlags Flags { get; set; }

		public int PlayLength { get; set; }
	}
}
