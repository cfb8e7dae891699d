/*
 * Interfaces for optional device abilities: internal recording, stimulation, test signal,
 * electrode shorting, impedance mode and Wi-Fi access point settings. Each reports success as a
 * bool or as a result enum from Enums.cs.
 */
using System;
using System.Collections.Generic;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;

namespace Ralvidor.Hardware
{
	interface IInternalStatusOperations
	{
		bool UpdateInternalStatus();
		bool AbortInternalRecord();
		/// <summary>
		/// The callback receives DeviceLongOperationStage values while the record switch runs.
		/// </summary>
		SwitchRecordResult SwitchInternalRecord(int State, SmartHeaderMode Mode, DateTime HeaderDateTime, byte[] HeaderUserData, int TimeLengthSeconds, DeviceLongOperationCallBack CallBackAction);
	}

    interface IStimulationController
    {
        bool SetStimulation(StimulationSettings settings);
    }

    interface ITestSignalSwitcher
	{
		bool SwitchTestSignal(bool State, bool StopEnabled);
	}

    public interface IShortable
    {
        bool ShortElectrodes(List<UID> UIDList);
    }

    interface IImpedanceSwitcher
	{
		SwitchImpedanceResult SwitchImpedance(bool State);
	}

    public interface IWifiConnectable
    {
        /// <summary>
        /// ref lets the implementation fill the caller's settings in place.
        /// </summary>
        bool ReadAccessPointData(ref WifiSettings settings);
        bool WriteAccessPointData(WifiSettings settings);
        byte CheckAccessPointData();
    }
}
