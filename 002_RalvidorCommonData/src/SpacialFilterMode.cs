/*
 * Four filter modes numbered 0 to 3, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum SpacialFilterMode
	{
		None											= 0,
		Components										= 1,
		ExcludeTaggedComponents							= 2,
		ExcludeUntaggedComponents						= 3,
	}
}
