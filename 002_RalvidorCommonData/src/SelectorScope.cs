/*
 * Selector scope flags in 32 bits, one bit per scope. Masks group them: ProcessingLayoutAll
 * gathers the processing and trend layout bits, and SessionIndependent gathers the upper half.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
	public enum SelectorScope : uint
	{
		None											= 0x00000000,

		Speed											= 0x00000001,
		Filters											= 0x00000002,
		Gain											= 0x00000004,

		DeviceInternalStatus							= 0x00000040,

		Time											= 0x00000080,
		Bands											= 0x00000100,
		Pairs											= 0x00000200,
		Gradients										= 0x00000400,

		ProcessingAppearance							= 0x00000800,
		IntervalChunking								= 0x00001000,
		ComponentsAppearance							= 0x00002000,

		TrendGlobal										= 0x00004000,
		TrendParameters									= 0x00008000,

		/// <summary>
		/// 0xFF00 covers exactly the eight members from Bands 0x100 to TrendParameters 0x8000.
		/// </summary>
		ProcessingLayoutAll								= 0x0000FF00,

		Montage											= 0x00010000,
		LabelsAndProbes									= 0x00020000,
		SleepStages										= 0x00040000,
		ArtifactRelated									= 0x00080000,

		FlashPrograms									= 0x00100000,
		AudioPrograms									= 0x00200000,
		FIRS											= 0x00400000,
		ERPPrograms										= 0x00800000,
		Templates										= 0x01000000,
		Processings										= 0x02000000,

		Scenario										= 0x04000000,
		PlugIns											= 0x08000000,

		TrendChannel									= 0x10000000,
		TrendTimeLine									= 0x20000000,

		Colors											= 0x80000000,

		/// <summary>
		/// 0xFFFF0000 covers every member from Montage upward, including Colors 0x80000000, while
		/// Time and the lower bits stay outside it.
		/// </summary>
		SessionIndependent								= 0xFFFF0000,
		All												= 0xFFFFFFFF,
	}
}
