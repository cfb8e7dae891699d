/*
 * Reuses all of the EEG protocol's commands and its scan, grab and decode path. It gives the
 * multichannel resource a 256000-byte scan limit and a 1000 ms idle interval, and it skips
 * configuration in Setup.
 */
namespace Ralvidor.Hardware.Protocol
{
    class Protocol_FTDI_REO : Protocol_FTDI_EEG, IConveyor
    {
        public Protocol_FTDI_REO(DeviceDescription Description) :
            base(Description)
        {
            if (Description.Resource is Resource_MultiChannel)
            {
                Description.Resource.Vendor = CommonData.VendorID.Default;
                (Description.Resource as Resource_MultiChannel).DataBuffer.BytesMax = 256000;
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 500;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 1000;
            }
        }

        /// <summary>
        /// Re-implementing IConveyor replaces only Setup, which sends nothing and reports success.
        /// The other IConveyor members still use the base implementations.
        /// </summary>
        bool IConveyor.Setup()
        {
            return true;
        }

    }
}
