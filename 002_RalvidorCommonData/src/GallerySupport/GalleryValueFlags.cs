/*
 * Byte-sized gallery value flags made of four independent bits, with 0x08 left unnamed and None
 * standing for the empty set.
 */
using System.Diagnostics.CodeAnalysis;
using Ralvidor.CommonData.ERP;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData.GallerySupport
{
	public enum GalleryValueFlags : byte
	{
		None											= 0x00,
		Enabled											= 0x01,
		Default											= 0x02,
		ImpedanceRestricted								= 0x04,
		Accented										= 0x10,
	}
}
