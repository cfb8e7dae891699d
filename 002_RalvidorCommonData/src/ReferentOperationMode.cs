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

		/// <summary>
		/// Modes of the hardware layer's protocols; their low 16 bits are clear, so a mode with
		/// its electrode index stripped (ProcessingMode) compares with them.
		/// </summary>
		AVERAGE                       = 0x00200000,
		SYSTEM_EXT                    = 0x00210000,
		BIP_SHORTS                    = 0x00220000,
		Auto                          = 0x00230000,
		Zero                          = 0x00240000,
		SelRef                        = 0x00250000,
		Driven                        = 0x00260000,
		BipolarLeft                   = 0x00270000,
		BipolarRight                  = 0x00280000,
		BipolarRef                    = 0x00290000,
		BipolarVertical               = 0x002A0000,
		Bit10                         = 0x002B0000,
		DirectRef                     = 0x002C0000,
		FA1                           = 0x002D0000,
		FA1Ex                         = 0x002E0000,
		FA1Ps                         = 0x002F0000,
		FA2                           = 0x00300000,
		Differential                  = 0x00310000,
		Differential1                 = 0x00320000,
		Differential2                 = 0x00330000,
		LinkToLE                      = 0x00340000,
		LinkToLM                      = 0x00350000,
		LinkToTable                   = 0x00360000,
		LinkToTotalTestValue          = 0x00370000,
		LinkToLETotalTestValue        = 0x00380000,
		LinkToLE_BipolarPairs         = 0x00390000,
		LinkToLE_BipolarPair19_20     = 0x003A0000,
		LinkToLE_BipolarPair37_38     = 0x003B0000,
		LinkToLM_BipolarPair19_20     = 0x003C0000,
		LinkToLM_BipolarPair37_38     = 0x003D0000,
		CustomLink                    = 0x003E0000,
		CustomLinkCFM                 = 0x003F0000,
		LE_CustomType                 = 0x00400000,

		/// <summary>
		/// No referent; a device may then report an empty referent mask.
		/// </summary>
		RefOff                        = 0x80000000,
		Undefined                     = 0xFFFF0000,

		/// <summary>
		/// Other names for the modes above: the common wire is the joined reference, the system
		/// referent the reference electrode, M1 and M2 the single ear electrodes and M1M2 both
		/// linked, SPECIAL a custom electrode named in the low 16 bits.
		/// </summary>
		WithWire                      = Joined,
		Common                        = Joined,
		SYSTEM                        = RefElectrode,
		M1                            = A1Electrode,
		M2                            = A2Electrode,
		LinkToE1                      = A1Electrode,
		LinkToE2                      = A2Electrode,
		M1M2                          = LinkedElectrodes,
		SPECIAL                       = CustomElectrode,
		AutoMode                      = Auto,
		None                          = Undefined,
	}
}
