/*
 * Plain carrier of one view operation, two long parameters, an object and an updates switch.
 */
namespace Ralvidor.CommonData
{
	public struct ViewOperationParameters
	{
		public ViewOperationEx	Operation;
		public long		Param1;
		public long		Param;
		public object	Obj;
		public bool		UpdatesEnabled;
	}
}
