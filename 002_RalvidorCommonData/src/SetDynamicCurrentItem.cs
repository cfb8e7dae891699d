/*
 * Delegate that receives one item as a plain object and returns nothing.
 */
namespace Ralvidor.CommonData
{
	public delegate void SetDynamicCurrentItem(object item);
}
