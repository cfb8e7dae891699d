/*
 * Three ways to handle unregistered channels, numbered 0 to 2, with MakeDead as the default.
 */
namespace Ralvidor.CommonData
{
	public enum UnregisteredChannelMode
	{
		MakeDead										= 0,
		MakeInvalid										= 1,
		KeepAlive										= 2,
	}
}
