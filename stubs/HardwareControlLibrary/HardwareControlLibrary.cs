// Stand-in for HardwareControlLibrary: the HAL files only alias its namespace
// (using HAL = HardwareControlLibrary;) and call nothing in it, so it holds no members.
namespace HardwareControlLibrary
{
	internal static class NamespaceMarker
	{
	}
}
