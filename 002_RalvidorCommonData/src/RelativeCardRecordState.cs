/*
 * Byte-sized card record states as single bits from 0x01 to 0x10, with NotAvailable as 0.
 */
namespace Ralvidor.CommonData
{
	public enum RelativeCardRecordState : byte
	{
		NotAvailable									= 0x00,
		Ready											= 0x01,
		Closed											= 0x02,
		RecordInProgress								= 0x04,
		Unknown											= 0x08,
		Disabled										= 0x10,
	}
}
