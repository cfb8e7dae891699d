// Stand-in for XNA 4.0's SoundEffect (Microsoft.Xna.Framework.Audio): it only keeps the WAV data it
// was read from; nothing plays it.
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
	public class SoundEffect
	{
		private readonly byte[] data;

		private SoundEffect(byte[] data)
		{
			this.data = data;
		}

		public static SoundEffect FromStream(Stream stream)
		{
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			return new SoundEffect(copy.ToArray());
		}
	}
}
