/*
 * Two program types numbered 1 and 2. No member names 0, which is the default value.
 */
namespace Ralvidor.CommonData
{
	public enum ScenarioProgramType
	{
		Standard										= 1,
		NeuroFeedback									= 2,
	}
}
