/*
 * Three response kinds with implicit values 0 to 2, so None is the default.
 */
namespace Ralvidor.CommonData.ERP
{
	public enum ResponseType
	{
		None,
		Skip,
		Press
	}
}
