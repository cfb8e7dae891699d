// Protocol namespaces that DeviceBase imports although it uses no type from them; declaring them
// lets those using directives resolve.
namespace Ralvidor.Hardware.LowLevel.Bluetooth { }
namespace Ralvidor.Hardware.Protocol.Syncable { }
