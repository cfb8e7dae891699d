/*
 * Reuses the FTDI-bridge transport and only switches the device mode to Bt122, so the base class's
 * GetProtocolClass tags enumerated devices as CL_Bt122; the object starts with no open handle (ID
 * -1).
 */
using H = Ralvidor.Hardware;
using Re = Ralvidor.Essentials;
using Rs = Ralvidor.Essentials.Smart;

namespace Ralvidor.Hardware.Protocol.Smart
{
    internal class SmartCoreLowLevelBT122 : SmartCoreLowLevelFTDIBridge
    {
        public SmartCoreLowLevelBT122()
        {
            DeviceMode = Re.LowLevelDeviceMode.Bt122;
            ID = -1;
        }
    }
}
