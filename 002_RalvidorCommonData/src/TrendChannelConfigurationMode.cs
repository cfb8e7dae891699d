/*
 * Trend channel configuration modes numbered 0 to 2, with Unknown as 0.
 */
namespace Ralvidor.CommonData
{
	public enum TrendChannelConfigurationMode
	{
		Unknown											= 0,
		ChannelList										= 1,
		ChannelMatrix									= 2,
	}
}
