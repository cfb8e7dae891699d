/*
 * Packs a view operation into one 64-bit value. The operation kind sits in bits 8 to 15, the
 * direction in bits 0 to 3, and the step unit or step size in bits 16 to 23. Exactness and
 * operation-specific bits lie above these, and an occurrence data type occupies bits 40 to 51.
 * Many names share a value and are told apart only by the mask or context that reads them, and the
 * Dashboard members are ready-made combinations.
 */
namespace Ralvidor.CommonData
{
	public enum ViewOperationEx : long
	{
		// Operation
		// ---------------------------------------------
		Stop                                    = 0x00000000,
		None = Stop,
		Move                                    = 0x00000100,
		Scroll                                  = 0x00000200,
		Switch                                  = 0x00000400,
		SelectChannel							= 0x00000800,
		Occurrence								= 0x00001000,

		/// <summary>
		/// Masking with 0xFF00 yields the operation; for example, DashboardMenuMoveByScreen 0x40100
		/// gives Move 0x100.
		/// </summary>
		OperationMask                           = 0x0000FF00,
		// ---------------------------------------------


		// Direction
		// ---------------------------------------------
		DirectionForward						= 0x00000001,
		DirectionBackward                       = 0x00000002,
		/// <summary>
		/// Equals 3, with both direction bits set.
		/// </summary>
		DirectionUndetermined = DirectionForward | DirectionBackward,

		DirectionMask							= 0x0000000F,
		// ---------------------------------------------


		// Step units
		// ---------------------------------------------
		Entire                                  = 0x00010000,
		Screen                                  = 0x00040000,
		Second                                  = 0x00080000,
		Tick                                    = 0x00100000,
		Pixel                                   = 0x00200000,
		Delta                                   = 0x00400000,
		SleepStage                              = 0x00800000,

		/// <summary>
		/// Uses the same bits as StepMask, so one field serves as either a unit or a step size. For
		/// example, 0x40000 is Screen, StepPixel4 and Speed at once.
		/// </summary>
		UnitMask                                = 0x00FF0000,

		// ---------------------------------------------


		// Step exactness
		// ---------------------------------------------
		Exact                                   = 0x10000000,
		Broadcasted                             = 0x20000000,


		/// <summary>
		/// 0x50000000 is Exact plus bit 0x40000000, which no other member names.
		/// </summary>
		ExactInit                               = 0x50000000,
		// ---------------------------------------------


		// Step size
		// ---------------------------------------------
		StepPixel1								= 0x00010000,
		StepPixel2								= 0x00020000,
		StepPixel4								= 0x00040000,
		StepPixel8								= 0x00080000,
		StepPixelMax							= 0x00100000,

		StepPage								= 0x00200000,
		StepRealTime							= 0x00800000,

		StepMask								= 0x00FF0000,
		// ---------------------------------------------


		// Operation specific
		// ---------------------------------------------

		Continuous								= 0x1 << 24,
		/// <summary>
		/// Continuous and Infinitive equal Locate and Delete, at 0x01000000 and 0x02000000.
		/// </summary>
		Infinitive								= 0x1 << 25,

		/// <summary>
		/// These operation-specific values reuse bits of the step field: OccurrenceLock equals
		/// Entire, Gain equals StepPixel2, and Speed equals Screen.
		/// </summary>
		OccurrenceLock							= 0x00010000,

		Gain									= 0x00020000,
		Speed									= 0x00040000,

		SnapOff                                 = 0x00000000,
		Off                                     = 0x00000000,

		/// <summary>
		/// SnapOn and Active equal Tick, StepPixelMax and Place_Manual. ZoomOn and ZoomOff equal
		/// Pixel and Delta.
		/// </summary>
		SnapOn                                  = 0x00100000,
		Active                                  = 0x00100000,


		ZoomOn                                  = 0x00200000,
		ZoomOff                                 = 0x00400000,


		Locate                                  = 0x01000000,
		Delete                                  = 0x02000000,
		SwitchState                             = 0x04000000,

		MoveTail                                = 0x08000000,
		/// <summary>
		/// Context equals Exact, 0x10000000.
		/// </summary>
		Context                                 = 0x10000000,

		Place_Manual                            = 0x00100000,
		Place_TimeAuto                          = 0x00200000,
		Place_Simplify                          = 0x00400000,
		/// <summary>
		/// Place_ExplicitOffsets is 0x500000 and Place_ExplicitCoords is 0x600000.
		/// </summary>
		Place_ExplicitOffsets                   = Place_Manual | Place_Simplify,
		Place_ExplicitCoords                    = Place_TimeAuto | Place_Simplify,
		Place_Service                           = 0x00800000,

		/// <summary>
		/// Written with seven hex digits, this is 0x00F00000, which covers the four placement bits.
		/// </summary>
		Place_Mask                              = 0x0F00000,

		// ---------------------------------------------


		// DataTypes
		// ---------------------------------------------

		GlobalTypeMarkerLeft                    = 0x0001000000000000L,
		GlobalTypeMarkerRight                   = 0x0002000000000000L,
		/// <summary>
		/// Equals MarkerLeft and MarkerRight combined. The other GlobalType values up to Spikes are
		/// plain codes 1 to 0xD in bits 48 to 51, compared as numbers.
		/// </summary>
		GlobalTypeMarkersBoth                   = 0x0003000000000000L,
		GlobalTypeProbe                         = 0x0004000000000000L,
		GlobalTypeLabel                         = 0x0005000000000000L,
		GlobalTypeArt                           = 0x0006000000000000L,
		GlobalTypeEpoch                         = 0x0007000000000000L,
		GlobalTypeSleepStage                    = 0x0008000000000000L,
		GlobalTypeError                         = 0x0009000000000000L,
		GlobalTypeStimLabels                    = 0x000B000000000000L,
		GlobalTypeUserEvents                    = 0x000C000000000000L,
		GlobalTypeSpikes                        = 0x000D000000000000L,

		/// <summary>
		/// Media is bit 44, outside the code field, so it can sit beside a type code.
		/// </summary>
		GlobalTypeMedia                         = 0x0000100000000000L,

		/// <summary>
		/// Covers bits 40 to 51: the type code field plus the Media bit. For example,
		/// DashboardMenuLocateArts 0x0006000001001000 masks to 0x0006000000000000, which is
		/// GlobalTypeArt.
		/// </summary>
		GlobalTypeMask                          = 0x000FFF0000000000L,

		// ---------------------------------------------


		// A # set of DashboardActionName descriptors # A
		// ---------------------------------------------

		// LocateArts 
		DashboardMenuLocateArts =
		    GlobalTypeArt | Locate | Occurrence,

		// LocateSpikes
		DashboardMenuLocateSpikes =
		    GlobalTypeSpikes | Locate | Occurrence,

		// LocateEpoches
		DashboardMenuLocateEpochs =
		    GlobalTypeEpoch | Locate | Occurrence,

		// LocateProbes
		DashboardMenuLocateProbes =
		    GlobalTypeProbe | Locate | Occurrence,

		// LocateStimLabels
		DashboardMenuLocateStimLabels =
		    GlobalTypeStimLabels | Locate | Occurrence,

		// LocateUserEvents
		DashboardMenuLocateUserEvents =
		    GlobalTypeUserEvents | Locate | Occurrence,

		// LocateUserLabels
		DashboardMenuLocateUserLabels =
		    GlobalTypeLabel | Locate | Occurrence,

		// LocateSleepStages
		DashboardMenuLocateSleepStages =
		    SleepStage | Locate | Occurrence,

		// LocateNoSleepStages
		DashboardMenuLocateNoSleepStages =
		    SleepStage | Locate | Occurrence | Active,

		// LocateAnyOccurrences
		DashboardMenuLocateAnyOccurrences =
		    Locate | Occurrence,

		// LocateErrors
		DashboardMenuLocateErrors =
		    GlobalTypeError | Locate | Occurrence,


		// Media
		DashboardMenuLocateMedia =
		    GlobalTypeMedia | Locate | Occurrence,


		// Move (tick)
		DashboardMenuMoveBySecond = Move | Second,

		/// <summary>one screen</summary>
		DashboardMenuMoveByScreen = Move | Screen,

		/// <summary>view size</summary>
		DashboardMenuMoveByDelta = Move | Delta,


		// Scroll
		DashboardMenuScrollFast = Scroll | Second,

		/// <summary>
		/// Equals 0x100200: Scroll plus the bit shared by StepPixelMax and Tick.
		/// </summary>
		DashboardMenuScrollMax = Scroll | StepPixelMax,

		// ---------------------------------------------

	}
}
