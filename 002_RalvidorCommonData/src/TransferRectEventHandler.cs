/*
 * Event handler delegate taking the sender and a TransferRectEventArgs.
 */
namespace Ralvidor.CommonData
{
	public delegate void TransferRectEventHandler(object sender, TransferRectEventArgs e);
}
