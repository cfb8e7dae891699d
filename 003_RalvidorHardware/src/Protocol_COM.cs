using System.Collections.Generic;
using Ralvidor.CommonData;
using System.IO.Ports;
using Ralvidor.Hardware;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Protocol interface for COM devices.
    /// </summary>
    internal class Protocol_Ralvidor_COM :
        Protocol_Base,
        IConnectable
    {   
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="Description">Device description instance.</param>
        public Protocol_Ralvidor_COM(DeviceDescription Description)
            : base(Description)
        {
            // Only the buffer size and power-up interval are set; IdleInterval and Vendor keep
            // their base values.
            if (Description.Resource is Resource_MultiChannel)
            {
                (Description.Resource as Resource_MultiChannel).DataBuffer.BytesMax = 256000;
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 500;
            }
        }

        /// <summary>
        /// Gives the command to open the device search by serial number.
        /// This function should be called periodically in the device search, if the list of available devices is not empty.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool IConnectable.Open()
        {
            // Nothing to open; always succeeds.
            return true;
        }

        /// <summary>
        /// Close device.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool IConnectable.Close(bool ShutDown)
        {
            return true;
        }

        /// <summary>
        /// Find all available instances of the device of a given class.
        /// </summary>
        /// <param name="Descriptions">Device description instance.</param>
        /// <returns>True if successfull, otherwise false.</returns>
        bool IConnectable.List(ref List<DeviceDescription> Descriptions)
        {
            // For COM devices it is possible to create the instance without the serial number
            return true;
        }
    }
}
