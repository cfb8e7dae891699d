/*
 * Scenario entry states numbered 0 to 4, running from None through Complete.
 */
namespace Ralvidor.CommonData
{
	public enum ScenarionEntryState
	{
		None											=  0,
		ReadyToStart									=  1,
		InProgress										=  2,
		OnPause											=  3,
		Complete										=  4,
	}
}
