using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
    using HAL = HardwareControlLibrary;

    /// <summary>
    /// General protocol implementation for all devices (FTD2XX.NET based on).
    /// </summary> 
    internal class Protocol_MKS_Base : Protocol_Base
    {
        /// <summary>
        /// System constructor.
        /// </summary>
        /// <param name="Description">Device description.</param>
        public Protocol_MKS_Base(DeviceDescription Description) : base(Description)
        { }
    }
}
