namespace Ralvidor.CommonData
{
	/// <summary>
	/// The low 16 bits hold an electrode index for custom references, e.g. CustomElectrodeCz =
	/// 0x01000000 | 137 = 0x01000089.
	/// </summary>
	public enum ReferentOperationMode : uint
	{
		Joined                        = 0x00000000,
		Separated                     = 0x00010000,
		RefElectrode                  = 0x00100000,
		A1Electrode	                  = 0x00110000,
		A2Electrode	                  = 0x00120000,
		LinkedElectrodes              = 0x00150000,
		CustomElectrode	              = 0x01000000,
		CustomElectrodeCz             = (CustomElectrode | 137),
	}
}
