/*
 * Names impulse kinds by fixed integer codes; None is -1, below Silence.
 */
namespace Ralvidor.CommonData.Audio
{
	public enum ImpulseType
	{
		None = -1,
		Silence = 0,
		Sin = 1,
		Square = 2,
		Triangle = 3,
		Saw = 4,
		/// <summary>
		/// Codes 5, 7 and 8 are unused.
		/// </summary>
		Delta = 6,
		Wave = 9,
	}
}
