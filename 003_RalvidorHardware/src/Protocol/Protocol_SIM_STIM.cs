//-------------------------
// SIM-STIM Driver
//-------------------------
using Ralvidor.Essentials;
using Ralvidor.Hardware;
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Ralvidor.Hardware.Protocol;

namespace Ralvidor.Hardware.Protocol
{
   /// <summary>
   /// A simulated driver that talks to no hardware. Open, Close and SetStimulation do nothing and
   /// report success. List hands out a fixed catalogue of fake devices, and Identify turns each
   /// entry's ReservedVersion into its reported Version.
   /// </summary>
   internal class Protocol_SIM_STIM : Protocol_Base, IConnectable, IDiscriminable, IStimulationController
   {
      #region public methods
      public Protocol_SIM_STIM(DeviceDescription Description) : base(Description)
      {
         // The vendor is forced on the description passed in, so callers see this driver as a
         // Ralvidor device whatever vendor the description carried before.
         Description.Resource.Vendor = VendorID.RALVIDOR;
      }
      //--------------
      // IConnectable
      //--------------
      bool IConnectable.List(ref List<DeviceDescription> Descriptions)
      {
         // The caller's list is cleared first, so it always ends up holding exactly the seven
         // fixed entries below, whatever it held before.
         Descriptions.Clear();
         // Each entry reuses this driver's protocol class and differs only in hardware class,
         // vendor, ReservedVersion and DriverName.
         var description = new DeviceDescription(HardwareClassID.SIMULATION, Description.ProtocolClass);
         description.Resource.Vendor = VendorID.RALVIDOR;
         // ReservedVersion is what Identify later copies into Resource.Version, so this entry
         // reports version 1 once identified and the ALIEN entries report 399.
         description.Resource.ReservedVersion = 1; // Simulation device version
         description.DriverName = "GOGGLES";
         // The listed serial stays "none". A detailed Identify writes "SIMX" into
         // Resource.SerialNumber, which is a separate field.
         description.DriverSerialNumber = "none";
         Descriptions.Add(description);
         description = new DeviceDescription(HardwareClassID.SIMULATION, Description.ProtocolClass);
         description.Resource.Vendor = VendorID.RALVIDOR;
         description.Resource.ReservedVersion = 2; // Simulation device version
         description.DriverName = "STAT";
         description.DriverSerialNumber = "none";
         Descriptions.Add(description);
         description = new DeviceDescription(HardwareClassID.SIMULATION, Description.ProtocolClass);
         description.Resource.Vendor = VendorID.RALVIDOR;
         description.Resource.ReservedVersion = 399; // Simulation device version
         description.DriverName = "ALIEN FLASH STIM DEVICE";
         description.DriverSerialNumber = "none";
         Descriptions.Add(description);
         description = new DeviceDescription(HardwareClassID.PHONO, Description.ProtocolClass);
         description.Resource.Vendor = VendorID.RALVIDOR;
         description.Resource.ReservedVersion = 200; // Phono device version
         description.DriverName = "RALVIDOR PHONO";
         description.DriverSerialNumber = "none";
         Descriptions.Add(description);
         description = new DeviceDescription(HardwareClassID.PHONO, Description.ProtocolClass);
         description.Resource.Vendor = VendorID.RALVIDOR;
         description.Resource.ReservedVersion = 1; // Phono device version
         description.DriverName = "Dummy AUDIO";
         description.DriverSerialNumber = "none";
         Descriptions.Add(description);
         description = new DeviceDescription(HardwareClassID.PHONO, Description.ProtocolClass);
         description.Resource.Vendor = VendorID.RALVIDOR;
         description.Resource.ReservedVersion = 399; // Phono device version
         description.DriverName = "ALIEN AUDIO STIM DEVICE";
         description.DriverSerialNumber = "none";
         Descriptions.Add(description);
         description = new DeviceDescription(HardwareClassID.MCS, Description.ProtocolClass);
         // This is the only listed entry with a vendor other than Ralvidor.
         description.Resource.Vendor = VendorID.SEnSOR;
         description.Resource.ReservedVersion = 1; // MCS device version
         description.DriverName = "MCS SEnSOR";
         description.DriverSerialNumber = "none";
         Descriptions.Add(description);
         // There is no failure path, so listing always succeeds.
         return true;
      }
      ///<sumarry>
      /// Identify particular physiological protocol device
      ///</sumarry>
      bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
      {
         // This works on the description passed in, not on the driver's own Description, because
         // the parameter shadows it. ret never changes, so Identify always reports success.
         bool ret = true;
         if (true)
         {
            // A description that never went through List keeps whatever ReservedVersion it already
            // had, and that value becomes its Version.
            Description.Resource.Version = Description.Resource.ReservedVersion;
            // Only a detailed request touches the serial number; otherwise the serial is left as
            // it was.
            if (Detailed)
            {
               Description.Resource.SerialNumber = "SIMX";
            }
         }

         return ret;
      }
      /// <summary>
      /// Open and Close do no work and always return true, so there is no connection state to keep
      /// between them.
      /// </summary>
      bool IConnectable.Open()
      {
         return true;
      }
      bool IConnectable.Close(bool ShutDown)
      {
         return true;
      }
      #endregion
      #region IStimulationController
      /// <summary>
      /// The settings are accepted and ignored, and true is returned for any input, null included.
      /// </summary>
      bool IStimulationController.SetStimulation(StimulationSettings Settings)
      {
         return true;
      }
      #endregion
   }
}
