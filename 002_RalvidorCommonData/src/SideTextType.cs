/*
 * Side text kinds numbered 0 to 4, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum SideTextType
	{
		None											= 0,
		PatientData										= 1,
		InstitutionData									= 2,
		ProbeData										= 3,
		SessionData										= 4,
	}
}
