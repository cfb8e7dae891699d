using Ralvidor.Essentials;
using Ralvidor.Essentials.Flow;
namespace Ralvidor.Hardware
{
	/// <summary>
	/// Симулятор ЭЭГ: the electrode and cap amplifiers of the simulator list, with the channels of
	/// their version tables.
	/// </summary>
	internal class Protocol_SIM_EEG : Protocol_SIM_Base, IConnectable, IPowerable, IDiscriminable, IConveyor
	{
		public Protocol_SIM_EEG(DeviceDescription Description)
			: base(Description)
		{
			enumHardwareClass = HardwareClassID.DEVICE_EEG_ELECTRODE | HardwareClassID.DEVICE_EEG_CAP;
		}

		protected override bool DeviceSpecificSetup(Resource_MultiChannel Resource)
		{
			bool bRet = Resource.PopulateEmitterFactory(false, Resource.DataType);
			Resource.Reconcile(Description);

			aw = Resource.EmitterFactory.GetHardwareIndex(UID.IN_ACC);
			EventExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.EVENT);

			return bRet;
		}
	}
}
