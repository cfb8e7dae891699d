/*
 * Declares the ERP run states, the ERP error codes and two WCF service contracts. The first
 * contract starts, checks, queries and ends an ERP process. The second drives a test within it
 * through its state, timing, trial queries, report and test upload.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Ralvidor.CommonData;
using Ralvidor.Essentials;
using Ralvidor.CommonData.ERP.Data;

namespace Ralvidor.CommonData.ERP
{
	public enum ERPState
	{
		NaN = 0,
		PreLoading = 1,
		Loading = 2,
		Сalibration = 3,
		PostСalibration = 4,
		Pause = 5,
		PauseCommand = 6,
		Work = 7,
    	СonstComponentsDelete = 8,
		/// <summary>
		/// Members from here on take no explicit value, so they continue counting from 8: None is 9
		/// and Waiting is 17.
		/// </summary>
		None,
		BeforeWarmup,
		Starting,
		Init,
		PreCalibration,
		PreTestEnding,
		TestEnding,
		OnPause,
		Waiting
	}

	public enum ErpErrorCode
	{
		NaN,
		ErpCommon_Unknown,
		AudioFormatNotSupported,
		AudioExclusiveModeFormatNotSupported,
		SoundcardNotFound,
		NoAudioDevices,
		UnknownError,
		AudioDeviceUnAvailible,
		AudioDeviceInvalidationFormat
    }

	[ServiceContract]
	public interface IERPManagerService
	{
		[OperationContract]
		bool TryStart();

		[OperationContract]
		void CheckError();

		[OperationContract]
		PCData GetInfo();

		[OperationContract]
		void KillERPProcess();
	}

	[ServiceContract]
	public interface IManagerService
	{
		/// <summary>
		/// WCF exposes the getter and the setter as two separate operations, because each accessor
		/// carries its own OperationContract.
		/// </summary>
		ERPState State { [OperationContract] get; [OperationContract] set; }

		[OperationContract]
		float GetLoadPercentage();

		[OperationContract]
		void SetVisualDelay(int delay);

		[OperationContract]
		int GetShownTrialsCount();

		[OperationContract]
		Ralvidor.CommonData.ERP.Test GetTestDescription();

		[OperationContract]
		string GetTrialID(int index);

		[OperationContract]
		int GetTrialLabel(int index);

		[OperationContract]
		int GetTrialsCount();

		[OperationContract]
		DateTime GetTrialStartTime(int index);

		[OperationContract]
		void Pause();

		[OperationContract]
		void Resume();

		[OperationContract]
		void SetTestTime(TimeSpan time);

		[OperationContract]
		void Init();

		[OperationContract]
		void Stop();

		/// <summary>
		/// A failure can come back to the caller as a SOAP fault whose detail is an ErpErrorCode
		/// value.
		/// </summary>
		[FaultContract(typeof(ErpErrorCode))]
		[OperationContract]
		void CheckError();

		[OperationContract]
		Response GetTrialResponse(int shownTrialsCount);

		[OperationContract]
		List<double> GetTrialDelays();

		[OperationContract]
		ReportCollector GetReport();

		[OperationContract]
		string GetAdaptedTest();

		/// <summary>
		/// The names and the data travel as two separate arrays in one call, and the contract
		/// itself does not tie their lengths together.
		/// </summary>
		[OperationContract]
		void UploadTest(Ralvidor.CommonData.ERPSessionParameters _parameters, string[] names, byte[][] data);
	}
}
