/*
 * Four feedback control modes numbered 0 to 3, so a default value is ManualEdge.
 */
namespace Ralvidor.CommonData.Biofeedback
{
	public enum FeedbackAutoControlMode
	{
		ManualEdge										= 0,
		AutoBounds										= 1,
		AutoEdge										= 2,
		Disabled										= 3,
	}
}
