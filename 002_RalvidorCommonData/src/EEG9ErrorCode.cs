/*
 * Numeric status and error codes made of three fields: the top byte (Global_Mask) names a group,
 * the middle byte (Core_Mask) holds a lower-level sub-code, and the low 16 bits (Main_Mask) number
 * the case inside the group. OK is zero in every field. The _Core_ members fill only the middle
 * byte, so one fits beside a group code without overlapping it. Several _Mask members in the low
 * word are single flag bits that some codes of their group carry. The same numbers recur across
 * groups and sub-lists, so a code is read by its group byte first.
 */
namespace Ralvidor.CommonData
{
	/// <summary>
	/// Backed by uint so that codes with the top bit set, such as ConclusionMask 0x80000000 and End
	/// 0xffffffff, fit in the enum.
	/// </summary>
	public enum EEG9ErrorCode : uint
	{
		// Master
		Global_Mask         = 0xff000000,

        /// <summary>
        /// Worked example: for ProcCore_Exp_NumberTooBig 0x00260000, Core_Mask keeps 0x26 in this
        /// byte, while Global_Mask and Main_Mask both give zero.
        /// </summary>
        Core_Mask           = 0x00ff0000,

		// Processing flags
		Main_Mask			= 0x0000ffff,	// e.g. feature masks

		// Completeness code
		OK                  = 0x00000000,

		// Error groups
        Common_Mask                                     = 0x10000000,
		Common_Unknown                                  = 0x10000001,
        Common_ResetProhibited                          = 0x10000002,
        Common_ScreenResolutionFail                     = 0x10000008,
        Common_XNAMissing                               = 0x10000009,
        Common_XNAFailed                                = 0x10000010,
        Common_RendererFailed                           = 0x10000011,
        Common_IPPMissing                               = 0x10000012,
        Common_PrintError                               = 0x10000020,
        Common_InvalidOS                                = 0x10000030,
        Common_StorageNotAvailable                      = 0x10000040,

		/// <summary>
		/// Within the Common group, the low word separates the sets of cases: the 0x00xx values
		/// first, then the database ones at 0x01xx, then the command-line ones at 0x03xx.
		/// </summary>
		Common_DatabasePipeNotAvailable                 = 0x10000100,
        Common_DatabaseTransferInterrupted              = 0x10000101,
        Common_UnknownDatabaseTransferError             = 0x10000102,

        Common_CommandLine_UnknownParameter             = 0x10000301,
        Common_CommandLine_FormatNotSupported           = 0x10000302,
        Common_CommandLine_InvalidFileName              = 0x10000303,
        Common_CommandLine_PathAsFileName               = 0x10000304,

        /// <summary>
        /// File codes use group byte 0x20. Export_Mask's byte 0x30 sets both this bit and
        /// Common_Mask's 0x10. A single-bit test against File_Mask or Common_Mask therefore also
        /// matches every Export, Import and PlugIn code, and only the whole top byte separates
        /// these groups.
        /// </summary>
        File_Mask           = 0x20000000,
		File_Unknown        = 0x20000001,
        File_FileMissing    = 0x20000010,
        File_SignatureFail  = 0x20000011,
        File_VersionTooOldFail = 0x20000012,
        File_VersionTooNewFail = 0x20000013,
        File_NoSessions     = 0x2000001A,

        File_PackageOpenFail = 0x20000021,
        File_PackageCorrupted = 0x20000022,
        File_PackageRootReadFail = 0x20000023,
        File_PackageRootWriteFail = 0x20000024,
        File_FileNameInvalid = 0x20000025,
        File_UnauthorizedAccess = 0x20000026,
        File_AccessDenied = 0x20000027,

		File_MemoryAllocationError = 0x20000030,

        File_NoFreeSpaceToCreateFile = 0x20000041,
        File_NoFreeSpaceToWriteFile = 0x20000042,
        File_ExceedFileSizeLimit = 0x20000043,
        File_NonNTFSWarning = 0x20000044,
        File_ReadFileOccupied = 0x20000045,
        File_WriteFileOccupied = 0x20000046,
        File_WriteFileOccupiedHere = 0x20000047,

		// upper 2 bits
        ProcessingMask              = 0x40000000,
		Processing_NotCalculated    = 0x40000001,
        Processing_CalculationInProgress = 0x40000002,
		Processing_NoChannels       = 0x40000003,
        Processing_NoTypedChannels  = 0x40000004,
		Processing_DataSourceInvalid = 0x4000000A,
        Processing_SessionInvalid   = 0x4000000B,

        /// <summary>
        /// Unlike the other Processing codes, this one also sets 0x01 in the Core_Mask byte. Its
        /// low word 0x0010 equals that of Processing_Picture_OutOfMemory 0x40000010, so comparing
        /// only the Main_Mask parts would not separate the two.
        /// </summary>
        Processing_OutOfMemory      = 0x40010010,

		Processing_Unknown          = 0x40001011,

        Processing_IPP_NotFound		= 0x40001100,
		Processing_IPP_Error		= 0x40001101,
		Processing_IPP_StatusError	= 0x40001102,
		Processing_IPP_OutOfMemory	= 0x40001103,

		/// <summary>
		/// The Range codes share their low words 0x2001 to 0x2011 with the Export_Range_ codes.
		/// Only the group byte, 0x40 here and 0x30 there, separates them.
		/// </summary>
		Processing_Range_None       = 0x40002001,
		Processing_Range_Coincide   = 0x40002003,
		Processing_Range_Swallowed  = 0x40002004,
		Processing_Range_TooShort   = 0x40002010,
		Processing_Range_TooLong    = 0x40002011,

		Processing_Arts_NoMethods       = 0x40003001,
		Processing_Arts_FIR_Calc_Fail   = 0x40003002,

        Processing_FIR_Calc_Fail    = 0x40003100,

		Processing_MapCalc_NotEnoughElectrodes  = 0x40004001,
		Processing_MapCalc_NotEnoughSingleRefs  = 0x40004002,
		Processing_MapCalc_SuperAdjacent        = 0x40004003,
		Processing_MapCalc_CalculationError     = 0x40004005,
		Processing_MapCalc_InvalidParameters    = 0x40004006,

		Processing_Bands_None		= 0x40004017,		
		Processing_Columns_None		= 0x40004018,		
		Processing_Pairs_Off		= 0x40004019,		
		Processing_Pairs_None		= 0x4000401A,		
		Processing_Pairs_NoValid	= 0x4000401B,		

        Processing_Picture_OutOfMemory              = 0x40000010,

		Processing_Cancelled        = 0x4000F000,

		/// <summary>
		/// Two bits: the Processing group bit and 0x1000 in the low word. Codes carrying both
		/// include Processing_Unknown 0x40001011, the IPP codes 0x400011xx, the Arts and FIR codes
		/// 0x40003xxx, and Processing_Cancelled 0x4000F000. Processing_Range_None 0x40002001 and
		/// the MapCalc codes 0x40004xxx do not carry them.
		/// </summary>
		Processing_CleanUpRequiredMask              = 0x40001000,

		/// <summary>
		/// The ProcCore_Exp_ codes run from 0x01 to 0xEF in the Core_Mask byte, with a zero top
		/// byte and low word. Their values repeat HAL_Core_ and HAL_Audio_Core_ values; for
		/// example, 0x00100000 is also HAL_Core_PowerLost. Enum.ToString on such a value can
		/// therefore give any of the names that share it.
		/// </summary>
		ProcCore_Exp_NotLoaded                      = 0x00010000,
		ProcCore_Exp_NotCompilled                   = 0x00020000,
		ProcCore_Exp_BracketsNotClosed              = 0x00100000,
		ProcCore_Exp_BracketsNotOpened              = 0x00110000,
		ProcCore_Exp_BracketsMisplacedClose         = 0x00120000,
		ProcCore_Exp_BracketsMisplacedOpen          = 0x00130000,
		ProcCore_Exp_NumberMisplaced                = 0x00210000,
		ProcCore_Exp_NumberNoFirstOperand           = 0x00220000,
		ProcCore_Exp_NumberInvalid                  = 0x00240000,
		ProcCore_Exp_NumberMultipleDecimal          = 0x00250000,
		ProcCore_Exp_NumberTooBig                   = 0x00260000,
		ProcCore_Exp_NumberDivisionNumberByZero     = 0x00270000,
		ProcCore_Exp_NumberDivisionZeroByZero       = 0x00280000,
		ProcCore_Exp_IdentifierMisplaced            = 0x00510000,
		ProcCore_Exp_IdentifierInvalid              = 0x00540000,
		ProcCore_Exp_IdentifierNotFound             = 0x005A0000,
		ProcCore_Exp_VariableWrongNaming            = 0x00600000,
		ProcCore_Exp_VariableDuplicate              = 0x00610000,
		ProcCore_Exp_VariableCrossReference         = 0x00620000,
		ProcCore_Exp_VariableSelfReference          = 0x00630000,
		ProcCore_Exp_VariableAmbiguity              = 0x00640000,
		ProcCore_Exp_ControlCharMisplaced_Equal     = 0x00E00000,
		ProcCore_Exp_ControlCharMisplaced_Semicolon = 0x00E10000,
		ProcCore_Exp_Unexpected_End                 = 0x00E20000,
		ProcCore_Exp_CharacterInvalid               = 0x00EF0000,

		// Conclusion Error
        ConclusionMask              = 0x80000000,
		Conclusion_StartNew         = 0x80001001,
		Conclusion_NoEntires        = 0x80008001,
		Conclusion_NotLoaded        = 0x80008002,
		Conclusion_XMLSyntaxError   = 0x80008010,
		Conclusion_XMLDeserializeError = 0x80008011,
		Conclusion_LabelNotFound    = 0x80001010,
		Conclusion_LabelNotDefined  = 0x80001011,
		Conclusion_LabelDuplicate   = 0x80000012,
		Conclusion_LabelReserved    = 0x80001014,
		Conclusion_InvalidMoveOperator = 0x80001020,
		Conclusion_OperatorDuplicate = 0x80001050,
		Conclusion_OperatorMoveConfuse = 0x80001051,
		Conclusion_OperatorInvalid  = 0x80001052,
		Conclusion_OperatorActionInvalid = 0x80001053 ,
		Conclusion_OperatorActionIllegal = 0x80001054 ,
		Conclusion_Infinity          = 0x80001029,
		Conclusion_StackEmpty        = 0x80001030,
		Conclusion_StackNotEmpty     = 0x80000031,
		Conclusion_End               = 0x80000100 ,
		/// <summary>
		/// A flag bit in the low word of Conclusion codes. Conclusion_StartNew 0x80001001 carries
		/// it; Conclusion_LabelDuplicate 0x80000012, Conclusion_StackNotEmpty 0x80000031 and
		/// Conclusion_End 0x80000100 do not.
		/// </summary>
		Conclusion_RequiredEntryID_Mask = 0x00001000 ,
		/// <summary>
		/// Of the Conclusion codes above, only NoEntires, NotLoaded, XMLSyntaxError and
		/// XMLDeserializeError (0x80008xxx) carry this bit.
		/// </summary>
		Conclusion_CriticalError_Mask = 0x00008000 ,

		// HAL Error
        HAL_Mask                = 0x01000000,
		HAL_FTDIMissing         = 0x010000FF,
		/// <summary>
		/// HAL codes use group byte 0x01. HAL_Audio_Mask 0x03 contains both this bit and
		/// Input_Mask's 0x02, so, as with Export, only the whole top byte separates these three
		/// groups.
		/// </summary>
		HAL_Unknown             = 0x01000001,
		HAL_Unsupported         = 0x01000002,

		HAL_AlreadyOpened       = 0x01000011,
		HAL_AlreadyPowered      = 0x01000012,
		HAL_AlreadyStarted      = 0x01000013,

		HAL_NotOpened           = 0x01000015,
		HAL_NotPowered          = 0x01000016,
		HAL_NotStarted          = 0x01000017,

		HAL_DetectRestricted    = 0x01000018,
		HAL_IdentifyRestricted  = 0x01000019,

		HAL_DescriptionFail     = 0x01000021,

		HAL_SerialFail          = 0x01000020,

		HAL_OpenFail            = 0x01000022,
		HAL_CloseFail           = 0x01000023,
		HAL_ProtocolFail        = 0x01000024,
		HAL_AuthorizationFail   = 0x01000025,
		HAL_AuthorizationLoginFail   = 0x01000026,

		HAL_PowerBatteryFail    = 0x01000030,
		HAL_PowerWiredFail      = 0x01000031,
		HAL_PowerUSBFail        = 0x01000032,

		HAL_IdentifyFail        = 0x01000035,
		HAL_StartFail           = 0x01000036,
		HAL_SetupFail           = 0x01000037,
		HAL_ScanFail            = 0x01000038,
		HAL_ThreadFail          = 0x01000039,
		HAL_ResourceFail        = 0x0100003A,
		HAL_MemoryReadFail      = 0x01000051,
		HAL_MemoryWriteFail     = 0x01000052,

        /// <summary>
        /// The HAL_Core_ sub-codes sit only in the Core_Mask byte: 0x01 to 0x10 in sequence, then
        /// the sensor values 0x31 to 0x34. HAL_Core_SensorOK is one of these sub-codes.
        /// </summary>
        HAL_Core_OpenBySerialFail       = 0x00010000,
		HAL_Core_OpenBusy               = 0x00020000,
		HAL_Core_SerialFail             = 0x00030000,
		HAL_Core_ParametersFail         = 0x00040000,
		HAL_Core_CloseFail              = 0x00050000,
		HAL_Core_PurgeFail              = 0x00060000,
		HAL_Core_ReadFail               = 0x00070000,
		HAL_Core_ReadTimeOut            = 0x00080000,

		HAL_Core_WriteFail              = 0x00090000,
		HAL_Core_DataMismatch           = 0x000A0000,
		HAL_Core_GetRxFail              = 0x000B0000,
		HAL_Core_Overflow               = 0x000C0000,
		HAL_Core_EnumerateFail          = 0x000D0000,
		HAL_Core_TickMiss               = 0x000E0000,
		HAL_Core_Idle                   = 0x000F0000,
		HAL_Core_PowerLost              = 0x00100000,

		HAL_Core_SensorError = 0x00310000,
		HAL_Core_SensorMissing = 0x00320000,
		HAL_Core_PatientMissing = 0x00330000,
		HAL_Core_SensorOK= 0x00340000,

        // audio (HAL)
		HAL_Audio_Mask                  = 0x03000000,

		HAL_Audio_ImpluseInvalid		= 0x03000002,
		HAL_Audio_WaveInvalid			= 0x03000003,
		HAL_Audio_WaveNotFound			= 0x03000004,
		/// <summary>
		/// The HAL_Audio_Core_ sub-codes likewise fill only the Core_Mask byte, 0x01 to 0x09 and
		/// then 0x10, beside the 0x03 audio group byte.
		/// </summary>
		HAL_Audio_Core_WrongRIFFSignature    = 0x00010000,
		HAL_Audio_Core_WrongWAVESignature    = 0x00020000,
		HAL_Audio_Core_WrongFORMATSignature  = 0x00030000,
		HAL_Audio_Core_WrongDATASignature    = 0x00040000,
		HAL_Audio_Core_NotSupported          = 0x00050000,
		HAL_Audio_Core_PCMNotSupported       = 0x00060000,
		HAL_Audio_Core_SamplingRateNotSupported = 0x00070000,
		HAL_Audio_Core_BitsPerSampleNotSupported = 0x00080000,
		HAL_Audio_Core_ChannelNumberNotSupported = 0x00090000,
		HAL_Audio_Core_ChunkHeaderCorrupted     = 0x00100000,


		// Input server
        Input_Mask                      = 0x02000000,
		Input_MontageNonconformance		= 0x02000002,
		Input_DeviceNonconformance		= 0x02000003,
		Input_MontageNoChannels			= 0x02000004,
		Input_MontageInvalidChannels	= 0x02000005,
		Input_ImpedanceTestUnsupported	= 0x02000006,
		Input_DeviceNonconformanceDB	= 0x02000007,
		Input_NothingDetected			= 0x02000008,
		Input_MultipleDetected			= 0x02000009,

		Input_StimulatorNotSet          = 0x02000101,
		Input_FatalTickMiss             = 0x02008031,
		Input_FatalDataCorrupt          = 0x02008032,
		Input_FatalIdle                 = 0x02008035,
		/// <summary>
		/// The warning and critical levels differ in the low word. Input_BatteryWarning 0x02001040
		/// lacks the Input_Critical_Mask bit 0x8000 and Input_BatteryCritical 0x02008041 has it;
		/// RecordSpaceLow and RecordSpaceCritical pair the same way.
		/// </summary>
		Input_BatteryWarning            = 0x02001040,
		Input_BatteryCritical           = 0x02008041,
		Input_RecordSpaceLow            = 0x02001050,
		Input_RecordSpaceCritical       = 0x02008051,

		Input_ConnectionSensorError     = 0x02000060,
		Input_ConnectionPatientError    = 0x02000061,

		Input_ButtonLeftPressedOnce     = 0x02000081,
		Input_ButtonRightPressedOnce    = 0x02000082,

		/// <summary>
		/// The calibration codes lie in 0x0F01 to 0x0F13 of the low word, so each one has every bit
		/// of Input_Calibration_Mask 0x02000F00 set.
		/// </summary>
		Input_Calibration_NotFound      = 0x02000F01,
		Input_Calibration_Absent        = 0x02000F10,
		Input_Calibration_ReadError     = 0x02000F11,
		Input_Calibration_Mismatch      = 0x02000F12,
		Input_Calibration_CheckSumFail  = 0x02000F13,

		/// <summary>
		/// The CAL, XML and ROM bits 0x1000, 0x2000 and 0x4000 lie above the 0x0Fxx calibration
		/// range, so any of them can sit beside a calibration code.
		/// </summary>
		Input_Calibration_CAL_Mask      = 0x00001000,
		Input_Calibration_XML_Mask      = 0x00002000,
		Input_Calibration_ROM_Mask      = 0x00004000,
		Input_Calibration_Mask          = 0x02000F00,

		Input_Calibration_Mode_Mask     = 0x00100000,

		/// <summary>
		/// Same bit as Conclusion_CriticalError_Mask. Among the Input codes, only the Fatal and
		/// Critical ones at 0x02008xxx carry it.
		/// </summary>
		Input_Critical_Mask             = 0x00008000,

        // Export server
        Export_Mask                     = 0x30000000,
		Export_NoChannels               = 0x30000003,
		Export_DataSourceInvalid        = 0x30000004,
        Export_EDF_Prohibited           = 0x30000005,

        /// <summary>
        /// Like Processing_OutOfMemory, this code also sets 0x01 in the Core_Mask byte; the two
        /// differ only in the group byte.
        /// </summary>
        Export_OutOfMemory              = 0x30010010,

		/// <summary>
		/// Export_Unknown, the Export_Range_ codes and Export_Cancelled repeat the low words of the
		/// matching Processing codes (0x1011, 0x20xx, 0xF000), so the group byte decides which one
		/// a code is.
		/// </summary>
		Export_Unknown                  = 0x30001011,
		Export_RewriteFile              = 0x30001012,
		Export_Inaccesible              = 0x30001013,

		Export_Range_None               = 0x30002001,
		Export_Range_Coincide           = 0x30002003,
		Export_Range_Swallowed          = 0x30002004,
		Export_Range_TooShort           = 0x30002010,
		Export_Range_TooLong            = 0x30002011,

        Export_TooLargeBlock            = 0x30003001,
        Export_TooManyViewChans         = 0x30003002,
        Export_TooManyInputChans        = 0x30003003,
        Export_More_Than_Gb_filesize    = 0x30003004,
        Export_NoBioChannel             = 0x30003005,
        Export_TooManyERP               = 0x30003006,

        /// <summary>
        /// The Import codes, and the PlugIn codes further down, share the Export group byte 0x30.
        /// They are told apart only by their low words, 0x4xxx and 0x6xxx.
        /// </summary>
        Import_NotValidEdfFile          = 0x30004001,
        Import_DifferentSamplingFreqsInEDF = 0x30004002,
        Import_TooManyComplexChannels   = 0x30004003,
        Import_ParseError               = 0x30004004,
        Import_HardwareInfoMissing      = 0x30004005,
        Import_NoPrivilegies            = 0x30004006,
        Import_FilePathIsTooLong        = 0x30004007,


		Export_DataTransfer_Down        = 0x30005001,

		Export_Cancelled                = 0x3000F000,

		PlugIn_PlugInNotSelected		= 0x30006001,
		PlugIn_ExecutableNotFound		= 0x30006010,
		PlugIn_ExecutableNotDefined		= 0x30006011,
		PlugIn_ExecutableStartError		= 0x30006012,
		PlugIn_CommandLineParameterUnknown		= 0x30006020,
		PlugIn_SourceFileNotAvailable			= 0x30006030,

		/// <summary>
		/// Sets all 32 bits, so (End &amp; m) == m for every mask above.
		/// </summary>
		End                             = 0xffffffff,
	}

}
