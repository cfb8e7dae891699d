/*
 * Event handler delegate taking the sender and a ViewOperationEventArgs.
 */
namespace Ralvidor.CommonData
{
	public delegate void ViewOperationEventHandler(object sender, ViewOperationEventArgs e);
}
