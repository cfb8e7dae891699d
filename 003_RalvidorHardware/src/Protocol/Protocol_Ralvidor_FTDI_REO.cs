using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
    using HAL = HardwareControlLibrary;

    /// <summary>
    /// REO specific protocol implementation class (based on FTD2XX.NET library).
    /// </summary> 
    internal class Protocol_Ralvidor_FTDI_REO : Protocol_Ralvidor_FTDI_EEG, IConveyor
    {
        /// <summary>
        /// Protocol_Ralvidor_FTDI_REO constructor.
        /// </summary>
        /// <param name="Description">Device description.</param>
        public Protocol_Ralvidor_FTDI_REO(DeviceDescription Description) : base(Description)
        { }

        #region IConveyor
        /// <summary>
        /// Setup.
        /// </summary>
        bool IConveyor.Setup()
        {
            // Replaces the inherited setup with an immediate success; no channel or buffer setup
            // is done for this device.
            return true;
        }
        #endregion
    }
}
