namespace NAudio.Wave.SampleProviders
{
	using NAudio.Wave;

	/// <summary>
	/// Passes the source's samples on with a volume factor for each channel.
	/// </summary>
	public class ChannelVolumeSampleProvider : ISampleProvider
	{
		private readonly ISampleProvider source;

		public ChannelVolumeSampleProvider( ISampleProvider source )
		{
			this.source = source;
			ChannelsVolumes = new float[ Channels ];
			for( int i = 0; i < ChannelsVolumes.Length; i++ )
				ChannelsVolumes[ i ] = 1f;
		}

		public int Channels
		{
			get { return source.WaveFormat.Channels; }
		}

		/// <summary>
		/// Factor per channel, 1 by default.
		/// </summary>
		public float[] ChannelsVolumes { get; private set; }

		public WaveFormat WaveFormat
		{
			get { return source.WaveFormat; }
		}

		public int Read( float[] buffer, int offset, int count )
		{
			int read = source.Read( buffer, offset, count );
			for( int i = 0; i < read; i++ )
				buffer[ offset + i ] *= ChannelsVolumes[ i % ChannelsVolumes.Length ];
			return read;
		}

		/// <summary>
		/// Moves a seekable source back to its first sample, so the sound can be played again.
		/// </summary>
		public void Rewind()
		{
			var stream = source as WaveStream;
			if( stream != null )
				stream.Position = 0;
		}
	}
}
