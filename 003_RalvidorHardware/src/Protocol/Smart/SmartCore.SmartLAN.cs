/*
 * Sets up a LAN core whose enumeration runs Detect with the 5000 ms timeout field. Detect returns
 * an empty list without searching, so no LAN devices are ever listed. Connect and Disconnect
 * report success without contacting any device, and Create and Destroy defer to the base class.
 */
using System;
using System.Collections.Generic;
using H = Ralvidor.Hardware;
using Hc= Ralvidor.Hardware.Common;
using Re = Ralvidor.Essentials;
using Rs = Ralvidor.Essentials.Smart;


namespace Ralvidor.Hardware.Protocol.Smart
{
    internal class SmartCoreLowLevelLAN : SmartCoreLowLevelBase
    {
        private const string DetectDeviceName = "Smart32Control";

        private Int32 LANDetectionTimeOutMilliseconds = 5000;
        private Int32 PollIntervalMilliseconds = 50;
        private Int32 Smart32ControlPort = 60889;

        public SmartCoreLowLevelLAN()
        {
            DeviceMode = Re.LowLevelDeviceMode.Lan;
        }

        public override void Create(DeviceDescription Description)
        {
            base.Create(Description);
        }

        internal override void Destroy(Boolean Shutdown)
        {
            base.Destroy(Shutdown);
        }

        internal override List<DeviceDescription> Enumerate()
        {
            // Always yields an empty list, because Detect ignores the timeout and builds a new
            // list.
            return Detect(LANDetectionTimeOutMilliseconds);
        }

        public override Boolean Connect()
        {
            return true;
        }

        public override Boolean Disconnect()
        {
            return true;
        }
        
        #region detector

        private List<DeviceDescription> Detect(Int32 TimeOutMilliSeconds)
        {
            return new List<DeviceDescription>();
        }

        #endregion
    }
}
