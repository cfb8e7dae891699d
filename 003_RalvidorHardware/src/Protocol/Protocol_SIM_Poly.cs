/*
 * Simulates a multichannel device protocol. The constructor tunes the multichannel resource's
 * power-up and idle intervals and data buffer length, and marks the hardware class as SIM_POLY.
 * DeviceSpecificSetup then fills the emitter factory, reconciles the resource with the description
 * and caches the hardware indices of the impedance, AW and event channels.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// Protocol_SIM_Poly - симулятор многоканального протокола
	/// </summary>
	class Protocol_SIM_Poly : Protocol_SIM_Base, IConnectable, IPowerable, IDiscriminable, IConveyor
	{
		#region Protocol_SIM_Poly - constructor
		/// <summary>
		/// конструктор класса протокола
		/// </summary>
		/// <param name="Description">описатель устройства</param>
		public Protocol_SIM_Poly(DeviceDescription Description)
			: base(Description)
		{
			// The intervals and buffer length are set only when the resource is a
			// Resource_MultiChannel; any other resource type keeps its own settings.
			if (Description.Resource is Resource_MultiChannel)
			{
				(Description.Resource as Resource_MultiChannel).PowerUpInterval = 750;
				(Description.Resource as Resource_MultiChannel).IdleInterval = 1200;
				(Description.Resource as Resource_MultiChannel).DataBuffer.SetCustomLength(5);
			}

			enumHardwareClass = HardwareClassID.SIM_POLY;
		}
		#endregion

		#region Protocol_SIM_Poly - members

		protected override bool DeviceSpecificSetup(Resource_MultiChannel Resource)
		{
			bool bRet = Resource.PopulateEmitterFactory(false, Resource.DataType);
			Resource.Reconcile(Description, UTID.DEV_MA40);

			// The indices are queried after PopulateEmitterFactory and Reconcile, so the factory
			// is filled before the lookups.
			ImpedanceExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.IMPEDANCE01);
			aw = Resource.EmitterFactory.GetHardwareIndex(UID.AW);
			EventExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.EVENT);

			// Only the result of PopulateEmitterFactory decides success.
			return bRet;
		}
		#endregion //end of members
	}
}
