/*
 * Opens an audio file with NAudio's AudioFileReader and wraps it in a ChannelVolumeSampleProvider,
 * so the returned stream's volume can be set per channel.
 */
namespace Ralvidor.ERP.Sound
{
	using NAudio.Wave;
	using NAudio.Wave.SampleProviders;

	class SampleProviderCreator
    {
        public static ChannelVolumeSampleProvider CreateInputStream( string fileName )
        {
            AudioFileReader audioFileReader = new AudioFileReader( fileName );
            ChannelVolumeSampleProvider dryStreamVolume = new ChannelVolumeSampleProvider( audioFileReader );
            return dryStreamVolume;
        }
    }
}
