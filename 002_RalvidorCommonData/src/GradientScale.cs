using System;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// A colour scale kept in the library.
	/// </summary>
	[Serializable]
	public class GradientScale : LibraryItem
	{
	}
}
