/*
 * Delegate that takes an export type and an integer parameter and returns an integer.
 */
namespace Ralvidor.CommonData
{
	public delegate int UserInteractionRequest(ForeignDataFileType exportType, int ParamType);
}
