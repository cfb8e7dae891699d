/*
 * Byte-sized alarm modes: AboveLevel is 1 and BelowLevel is 2, with Critical on the separate value
 * 16.
 */
using System.Diagnostics.CodeAnalysis;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
	public enum ValueAlarmMode : byte
	{
		None											= 0,
		AboveLevel										= 1,
		BelowLevel										= 2,
		Critical										= 16,
	}
}
