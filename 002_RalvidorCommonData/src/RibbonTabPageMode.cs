/*
 * Ribbon tab page choices as plain consecutive codes 0 to 10, not bits, with DoesNotMatter as 0
 * and the default.
 */
namespace Ralvidor.CommonData
{
	public enum RibbonTabPageMode
	{
		DoesNotMatter									=  0,
		EegPageMain										=  1,
		EegPageAny										=  2,
		ProcessingPageMain								=  3,
		ProcessingPageAppearance						=  4,
		ProcessingPageAny								=  5,
		TrendsPageAny									=  6,
		TrendsPageMain									=  7,
		TrendsPageParameters							=  8,
		TrendsPageParametersAny							=  9,
		AmbulatoryPageMain								=  10,
	}
}
