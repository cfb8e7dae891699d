/*
 * Three sequential values; Markers, at 0, is the default value.
 */
namespace Ralvidor.CommonData
{
	public enum PlugInRangeMode
	{
		Markers,
		Entire,
		MarkersOrEntire
	}
}
