/*
 * Reuses the FTDI-bridge transport under the SilabsCPBridge mode, so enumerated devices get
 * protocol class CL_SmartCL.
 */
using H = Ralvidor.Hardware;
using Re = Ralvidor.Essentials;
using Rs = Ralvidor.Essentials.Smart;

namespace Ralvidor.Hardware.Protocol.Smart
{
    internal class SmartCoreLowLevelSilabs : SmartCoreLowLevelFTDIBridge
    {
        public SmartCoreLowLevelSilabs()
        {
            DeviceMode = Re.LowLevelDeviceMode.SilabsCPBridge;
            ID = -1;
        }
    }
}
