using Ralvidor.Essentials;
using Ralvidor.Essentials.Flow;
namespace Ralvidor.Hardware.Protocol.SIM
{
	/// <summary>
	/// An empty class.
	/// </summary>
	internal class Protocol_SIM_EEG_Test
	{
	}
}
