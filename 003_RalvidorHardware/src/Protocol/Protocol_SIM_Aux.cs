/*
 * Protocol for the AUX hardware class built on Protocol_SIM_Base: the constructor sets the vendor
 * and hardware class, and SetStimulation accepts any settings and returns true.
 */
namespace Ralvidor.Hardware.Protocol
{
  using Essentials;

  internal class Protocol_SIM_Aux : Protocol_SIM_Base, IConnectable, IDiscriminable, IStimulationController
  {
    public Protocol_SIM_Aux(DeviceDescription Description)
    : base(Description)
    {
      Description.Resource.Vendor = VendorID.NIC;

      enumHardwareClass = HardwareClassID.AUX;
    }

    bool IStimulationController.SetStimulation(StimulationSettings Settings)
    {
      return true;
    }
  }

}
