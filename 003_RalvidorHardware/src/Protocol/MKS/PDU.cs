/*
 * Two internal enums list the EMG command kinds and event kinds, with implicit values counting up
 * from zero.
 */
namespace Ralvidor.Hardware.Protocol.MKS
{
    internal enum EMGCommand
    {
        SetLed,
        AcquisitionStart,
        AcquisitionStop,
        ConnectionClose,
        TurnOff
    };

    internal enum EMGEventType
    {
        Button,
        Activity,
        FreeFall,
        Orientation,
        Start,
        Charge
    };
}
