using System;
using System.Collections.Generic;
using FTD2XX_NET;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// Base of the command-driven protocols over an FTDI link: a command is put in SendBuffer with
	/// its length in BytesToSend, and the expected reply in CheckBuffer with its length in
	/// BytesToReceive, before SendData is called. A 0xFF byte in CheckBuffer matches any reply
	/// byte.
	/// </summary>
	internal abstract class Protocol_Ralvidor_FTDI_Base : Protocol_FTDI_Base, IConnectable
	{
		/// <summary>
		/// Size of each command buffer; the largest command is a 513-byte memory write and the
		/// largest reply a 512-byte memory read.
		/// </summary>
		protected const int CommandBufferSize = 4096;

		/// <summary>
		/// Milliseconds to wait for a command's reply.
		/// </summary>
		protected const int AnswerTimeOut = 1000;

		/// <summary>
		/// Reply byte in CheckBuffer that matches any received byte.
		/// </summary>
		protected const byte AnyByte = 0xFF;

		protected byte[] SendBuffer = new byte[CommandBufferSize];
		protected byte[] CheckBuffer = new byte[CommandBufferSize];
		protected byte[] ReceiveBuffer = new byte[CommandBufferSize];

		protected int BytesToSend;
		protected uint BytesToReceive;
		protected uint AvailableForRead;
		protected uint BytesActuallyProcessed;

		/// <summary>
		/// Set while a LED-state command is being sent, so the power-up keep-alive does not
		/// interleave with it.
		/// </summary>
		protected bool SendingLedState = false;

		/// <summary>
		/// Accumulated samples of impedance mode; null in the other modes.
		/// </summary>
		protected ImpedanceAccumulatorBuffer ImpBuffer;

		/// <summary>
		/// Delays the event channel against the samples where the device needs it; null otherwise.
		/// </summary>
		protected EventDelayBuffer EventBuffer;

		public Protocol_Ralvidor_FTDI_Base(DeviceDescription Description)
			: base(Description)
		{
		}

		#region IConnectable
		bool IConnectable.List(ref List<DeviceDescription> Descriptions)
		{
			return ListFTDIDevices(ref Descriptions);
		}

		bool IConnectable.Open()
		{
			return OpenDriver();
		}

		bool IConnectable.Close(bool ShutDown)
		{
			if (ftdi == null)
				return true;
			return CloseDriver();
		}
		#endregion

		#region Commands
		/// <summary>
		/// Writes the first BytesToSend bytes of SendBuffer. With ClearInput, bytes still waiting
		/// in the link are dropped first; with ReceiveAnswer, the reply is then read and checked
		/// by TestData. Failures are recorded in HALError.
		/// </summary>
		protected bool SendData(bool ClearInput, bool ReceiveAnswer = false)
		{
			if (ftdi == null)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
				return false;
			}

			if (ClearInput)
			{
				CoreErrorCode purgeError = CoreErrorCode.OK;
				FTDICommon.Purge(ftdi, true, false, ref purgeError);
				if (purgeError != CoreErrorCode.OK)
				{
					HALError.AssignCoreCode(HALCoreErrorCode.PurgeFail);
					return false;
				}
			}

			uint written = 0;
			if (ftdi.Write(SendBuffer, BytesToSend, ref written) != FTDI.FT_STATUS.FT_OK || written != BytesToSend)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
				return false;
			}

			if (ReceiveAnswer)
			{
				return TestData();
			}
			return true;
		}

		/// <summary>
		/// Waits up to AnswerTimeOut for BytesToReceive bytes, reads them into ReceiveBuffer and
		/// compares them with CheckBuffer.
		/// </summary>
		protected bool TestData()
		{
			int started = Environment.TickCount;
			while (true)
			{
				AvailableForRead = 0;
				if (ftdi == null || ftdi.GetRxBytesAvailable(ref AvailableForRead) != FTDI.FT_STATUS.FT_OK)
				{
					HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
					return false;
				}
				if (AvailableForRead >= BytesToReceive)
					break;
				if (Environment.TickCount - started > AnswerTimeOut)
				{
					HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
					return false;
				}
				System.Threading.Thread.Sleep(1);
			}

			BytesActuallyProcessed = 0;
			if (ftdi.Read(ReceiveBuffer, BytesToReceive, ref BytesActuallyProcessed) != FTDI.FT_STATUS.FT_OK
				|| BytesActuallyProcessed != BytesToReceive)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
				return false;
			}

			for (int i = 0; i < BytesToReceive; i++)
			{
				if (CheckBuffer[i] != AnyByte && CheckBuffer[i] != ReceiveBuffer[i])
				{
					HALError.AssignCoreCode(HALCoreErrorCode.DataMismatch);
					return false;
				}
			}
			return true;
		}
		#endregion

		#region Impedance
		/// <summary>
		/// Sets every emitter to the carrier rate, sizes the accumulator to half a second of ticks
		/// and builds the impedance array with one element per emitter.
		/// </summary>
		protected void PrepareImpedanceBuffer(Resource_MultiChannel Resource)
		{
			foreach (EmitterDescription ed in Resource.EmitterFactory)
			{
				ed.SamplingFrequency = Resource.EmitterFactory.SamplingFrequency;
			}

			int TickFrequency = (int)(Resource.EmitterFactory.SamplingFrequency / 2);
			ImpBuffer = new ImpedanceAccumulatorBuffer(TickFrequency, Resource.InputHardwareChannelCountExternal);

			Resource.ImpedanceArray = new ImpedanceElementArray(Resource.EmitterFactory.ElectrodeList, null, 0);
			for (int i = 0; i < Resource.EmitterFactory.EmitterCount; i++)
			{
				EmitterDescription ed = Resource.EmitterFactory.GetEmitterDescription(i);
				UID RealUID = ed.UID;
				int eindex = Resource.EmitterFactory.GetEmitterDescriptionIndex(RealUID);
				// ImpedanceElement counts hardware indices from 1.
				ImpedanceElement el = new ImpedanceElement(Resource.GetRemappedUID(RealUID), eindex, -1, ed.HardwareIndex + 1);
				Resource.ImpedanceArray.Add(el);
			}
			Resource.ImpedanceArray.PrepareIndices();
		}

		/// <summary>
		/// Turns the accumulated samples into amplitudes, the amplitudes into impedances, and
		/// copies each emitter's preliminary and result values to its impedance element.
		/// </summary>
		protected virtual void UpdateImpedanceServiceData(ImpedanceAccumulatorBuffer ImpBuffer, Resource_MultiChannel Resource)
		{
			if (ImpBuffer == null)
				return;

			ImpBuffer.RecalculateImpedanceAmplitudes(Resource);
			Resource.GetImpedanceCalculationModel().AmplitudesToImpedances(Resource);

			if (Resource.ImpedanceArray == null)
				return;
			foreach (ImpedanceElement ie in Resource.ImpedanceArray)
			{
				if (ie.EmitterIndex == -1)
					continue;
				EmitterDescription ed = Resource.EmitterFactory.GetEmitterDescription(ie.EmitterIndex);
				if (ed != null)
				{
					ie.PreliminaryValue = ed.ImpedancePreliminaryValue;
					ie.ResultValue = ed.ImpedanceResultValue;
				}
			}
		}
		#endregion
	}
}
