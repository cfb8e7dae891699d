/*
 * Sequential values from 0, so Unchanged is the default value.
 */
namespace Ralvidor.CommonData
{	
	public enum GlobalRangeVisibilityState
	{
		Unchanged,
		ExpandAll,
		CollapseAll,
		TemporaryExpandAll,
		TemporaryCollapseAll,
		RestoreAll,
	}
}
