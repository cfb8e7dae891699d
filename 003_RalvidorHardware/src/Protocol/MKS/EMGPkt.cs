/*
 * Holds per-packet sample and channel counts for data and EMG payloads.
 */
namespace Ralvidor.Hardware.Protocol.MKS
{
	internal class EMGPkt
	{
		public const int SamplesCountData = 8;
		public const int ChannelsCountData = 4;
		public const int SamplesCountEMG = 32;
		public const int ChannelsCountEMG = 1;
	}
}
