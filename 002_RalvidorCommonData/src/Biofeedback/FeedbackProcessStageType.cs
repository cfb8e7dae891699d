/*
 * Stages of a feedback process. Unknown is 0, so a default value reads as Unknown, and the real
 * stages run from 1 to 6.
 */
namespace Ralvidor.CommonData.Biofeedback
{
	public enum FeedbackProcessStageType
	{
		Unknown											= 0,

		Calibrating										= 1,
		Training										= 2,
		Resting											= 3,
		Paused											= 4,
		Stopped											= 5,
		Blank											= 6,
	}
}
