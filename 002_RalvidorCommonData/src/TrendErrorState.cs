/*
 * Trend error states as consecutive codes 0 to 55, grouped by subject with blank lines. OK is 0
 * and Unknown is the largest uint, 0xffffffff.
 */
namespace Ralvidor.CommonData
{
	public enum TrendErrorState : uint
	{
		OK												= 0,

		/// <summary>
		/// Codes 1 to 9 are global and library errors.
		/// </summary>
		GlobalPlotAbsent								= 1,
		GlobalSessionAbsent								= 2,
		GlobalSlotAbsent								= 3,
		GlobalInputModeNotSupported						= 4,
		GlobalSessionNotSecured							= 5,
		GlobalLinkMethodAbsent							= 6,
		IPPLibraryError									= 7,
		ShredderError									= 8,
		DetectorError									= 9,

		/// <summary>
		/// Codes 10 to 13 concern banks.
		/// </summary>
		BanksNone										= 10,
		BanksEmpty										= 11,
		BankCompatibleAbsent							= 12,
		KindRestricted									= 13,

		/// <summary>
		/// Codes 14 to 19 concern parameters and values.
		/// </summary>
		ParametersAbsent								= 14,
		ValuesNone										= 15,
		ValuesNotEnough									= 16,
		ValuesTracerNone								= 17,
		ValuesTracerMismatch							= 18,
		ValuesNegativeNotSupported						= 19,

		/// <summary>
		/// Codes 20 to 22 concern filters.
		/// </summary>
		FilterError										= 20,
		FilterAbsent									= 21,
		FilterSamplingFrequencyNotSupported				= 22,

		/// <summary>
		/// Codes 23 to 29 concern band sets.
		/// </summary>
		BandSetNotAssigned_								= 23,
		BandSetNotAssignedExpression					= 24,
		BandSetEmpty									= 25,
		BandSetNoFFTSource								= 26,
		BandSetNotValid									= 27,
		BandSetNotValidExpression						= 28,
		BandSetExpressionError							= 29,

		/// <summary>
		/// Codes 30 to 48 concern channels, split into general, mandatory, and availability or
		/// measurement groups.
		/// </summary>
		ChannelNotAssigned								= 30,
		ChannelNotExists								= 31,
		ChannelPrimaryInvalid							= 32,
		ChannelSecondaryInvalid							= 33,
		ChannelReferentInvalid							= 34,
		ChannelNotRegistered							= 35,
		ChannelDeviceMismatch							= 36,
		ChannelInvalid									= 37,
		ChannelError									= 38,
		ChannelAutoNothingFound							= 39,
		ChannelMatrixInvalid							= 40,
		ChannelMatrixUnformed							= 41,

		ChannelMandatoryNotExists						= 42,
		ChannelMandatoryNotRegistered					= 43,

		ChannelNotAvailable_Impedance					= 44,
		ChannelNotAvailable_DC							= 45,
		ChannelNotAvailable_Battery						= 46,
		ChannelNotMeasured_Impedance					= 47,
		ChannelNotMeasured_DC							= 48,

		/// <summary>
		/// Codes 49 to 53 concern occurrences, and codes 54 and 55 cover data that is awaited or
		/// absent.
		/// </summary>
		OccurrenceInvalid								= 49,
		OccurrenceForUserUID_NotCalculated				= 50,
		OccurrenceForMandatoryUID_NotCalculated			= 51,
		OccurrenceForMandatoryUID_NotCalculatable		= 52,
		OccurrenceWithoutUID_NotCalculated				= 53,

		WaitingData										= 54,
		SourceValuesAbsent								= 55,

		Unknown											= 0xffffffff,
	}
}
