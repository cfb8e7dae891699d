/*
 * Simulates a pulse oximeter: it reports the pulse hardware class, fills its emitters at setup,
 * and gives each signal a slow sine around a fixed level.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// Симулятор пульсоксиметра: pulse rate about 70 and saturation about 97, slowly varying
	/// </summary>
	internal class Protocol_SIM_Pulse : Protocol_SIM_Base, IConnectable, IPowerable, IDiscriminable, IConveyor
	{
		public Protocol_SIM_Pulse(DeviceDescription Description)
			: base(Description)
		{
			enumHardwareClass = HardwareClassID.DEVICE_PULSE;
		}

		protected override bool DeviceSpecificSetup(Resource_MultiChannel Resource)
		{
			bool bRet = Resource.PopulateEmitterFactory(false, Resource.DataType);
			Resource.Reconcile(Description);
			return bRet;
		}

		protected override void AddSignal(UID uid, double Amp, double UnitsPerSample)
		{
			// Saturation centres on 97 and every other signal on 70.
			double level = uid == UID.SAT ? 97 : 70;
			// Swing 2 and the level are divided by UnitsPerSample, e.g. 70 at 0.5 units per sample
			// gives 140.
			gen.AddSignalParameters(uid, SignalForm.Ampsin, 4.123E-1, 2 / UnitsPerSample, level / UnitsPerSample);
		}
	}
}
