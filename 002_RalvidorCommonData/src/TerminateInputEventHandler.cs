/*
 * Event handler delegate for ending input, taking the sender and a TerminateInputEventArgs.
 */
namespace Ralvidor.CommonData
{
	public delegate void TerminateInputEventHandler(object sender, TerminateInputEventArgs e);
}
