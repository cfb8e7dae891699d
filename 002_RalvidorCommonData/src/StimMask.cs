/*
 * First covers bits 2 and 3 (12), Second covers bits 4 and 5 (48), and Full is both.
 */
namespace Ralvidor.CommonData
{
	public enum StimMask
	{
		First           = 12,
		Second          = 48,
		Full            = 60,
	}
}
