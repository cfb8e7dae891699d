/*
 * Delegate types for core events, long-operation progress and timer callbacks, plus the interface
 * that sends a firmware image in blocks.
 */
using System;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;

namespace Ralvidor.Hardware
{
	public delegate void CoreEventEventHandler(object sender, CoreEventEventArgs e);

	/// <summary>
	/// Parameter defaults to 0, so callers may pass only the stage.
	/// </summary>
	public delegate void DeviceLongOperationCallBack(DeviceLongOperationStage Stage, int Parameter = 0);

	interface IFirmwareUpdater
	{
		bool Check(byte[] buffer);
		/// <summary>
		/// Position and BlockLength are passed by reference so the implementation can set them.
		/// </summary>
		bool Init(byte[] buffer, ref int Position, ref int BlockLength);
		bool Send(byte[] buffer, int Count, int Index);
		bool DeInit();
	}

	delegate void KillTimerCallBack(StockedCoreObject Obj);
}
