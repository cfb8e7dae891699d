namespace Ralvidor.CommonData
{
	/// <summary>
	/// Active keeps the current per-range layout.
	/// </summary>
	public enum RangeMode
	{
		Active,				// current layout
		FullCollapse,		// collapse all ranges
		FullExpand,			// expand all ranges
	}
}
