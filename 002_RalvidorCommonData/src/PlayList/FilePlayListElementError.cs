/*
 * Result of checking a file play-list element: OK is 0 and FileNotFound is 1.
 */
namespace Ralvidor.CommonData.PlayList
{
	public enum FilePlayListElementError
	{
		OK,
		FileNotFound,
	}
}
