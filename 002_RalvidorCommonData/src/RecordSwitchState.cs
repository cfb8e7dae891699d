/*
 * Recording states. Each Switched value is its base state plus bit 0x10, so masking with 0x0F
 * recovers the base; for example, 0x11 gives Recording.
 */
namespace Ralvidor.CommonData
{
	public enum RecordSwitchState : byte
	{
		Unknown											= 0x00,
		Recording										= 0x01,
		NotRecording									= 0x02,
		SwitchedToRecording								= 0x10 | Recording,
		SwitchedToNotRecording							= 0x10 | NotRecording,
	}
}
