/*
 * Time kinds numbered 0 to 4, with Unknown as 0 and the default.
 */
namespace Ralvidor.CommonData
{
	public enum TimeKind
	{
		Unknown											= 0,
		Exact											= 1,
		Watch											= 2,
		Corrected										= 3,
		Temp											= 4,
	}
}
