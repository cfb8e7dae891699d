/*
 * Declares a Bluetooth core that keeps SmartCoreBase behaviour unchanged.
 */
namespace Ralvidor.Hardware.Protocol.Smart
{
    internal class SmartCoreBluetooth : SmartCoreBase
    {
        public SmartCoreBluetooth() { }
    }
}
