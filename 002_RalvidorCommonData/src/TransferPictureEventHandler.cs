/*
 * Event handler delegate taking the sender and a TransferPictureEventArgs.
 */
namespace Ralvidor.CommonData
{
	public delegate void TransferPictureEventHandler(object sender, TransferPictureEventArgs e);
}
