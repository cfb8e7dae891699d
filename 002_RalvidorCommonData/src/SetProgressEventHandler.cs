/*
 * Delegate that receives a single integer progress value and returns nothing.
 */
namespace Ralvidor.CommonData
{
	public delegate void SetProgressEventHandler(int iProgressPercentage);
}
