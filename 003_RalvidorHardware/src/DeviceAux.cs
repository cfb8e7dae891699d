/*
 * Gives an opened device's protocol object a way to play stored memory slots, set stereo volume
 * and write buffers into device memory, with failures reported through SetError. Each method
 * decides what to do by testing which interfaces the protocol implements.
 */
namespace Ralvidor.Hardware
{
    using Ralvidor.Essentials;

    public class DeviceAux : DeviceBase
    {
        public bool Play(int MemoryIndex)
        {
            // Checks run in order. An unopened device fails first, then a powerable protocol that
            // is not powered fails; a protocol without IPowerable skips the power check.
            if (!opened)
            {
                return SetError(HALErrorCode.NotOpened, ActiveDeviceDescription);
            }
            if ((Protocol is IPowerable) && !powered)
            {
                return SetError(HALErrorCode.NotPowered, ActiveDeviceDescription);
            }
            // A protocol without IPlayer does nothing here and still yields true.
            if (Protocol is IPlayer)
            {
                (Protocol as IPlayer).Select(MemoryIndex);
                (Protocol as IPlayer).Play();
            }
            return true;
        }
        public bool SetVolume(int VolumeLeft, int VolumeRight)
        {
            if (!opened)
            {
                return SetError(HALErrorCode.NotOpened, ActiveDeviceDescription);
            }
            if ((Protocol is IPowerable) && !powered)
            {
                return SetError(HALErrorCode.NotPowered, ActiveDeviceDescription);
            }
            // Starts false, so a protocol without IPlayer reports failure, unlike Play.
            bool result = false;
            if (Protocol is IPlayer)
            {
                result = (Protocol as IPlayer).SetVolume(VolumeLeft, VolumeRight);
            }
            return result;
        }
        public bool ReadMemory(ref byte[] buffer, int MemoryIndex)
        {
            return false;
        }
        public bool WriteMemory(byte[] buffer, int Count, int MemoryIndex)
        {
            // Only an amplifier whose protocol is an ITransmitter tries the send; any other device
            // returns false without calling SetError. A failed Send records MemoryWriteFail.
            return (ActiveDeviceDescription.HardwareClass == HardwareClass.Amplifier) &&
                (Protocol is ITransmitter) &&
                                    ((
            (Protocol as ITransmitter).Send(buffer, Count, MemoryIndex) ||
            SetError(HALErrorCode.MemoryWriteFail, ActiveDeviceDescription))
                                    );
            }
    }
}
