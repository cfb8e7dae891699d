/*
 * Start is 0 and the default value; Stop follows as 1.
 */
namespace Ralvidor.CommonData
{
	public enum  RangeEdge
	{
		Start =0,
		Stop,        
	}
}
