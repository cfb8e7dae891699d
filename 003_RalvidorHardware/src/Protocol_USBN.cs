/*
 * A USB protocol class whose constructor, when given a multichannel resource, sets that resource's
 * buffer limit, power-up interval and idle interval. Its IConnectable Open, Close and List members
 * do no work and always report success.
 */
using Ralvidor.CommonData;
using Ralvidor.Hardware;


namespace Ralvidor.Hardware
{
    internal class Protocol_Ralvidor_USBN : Ralvidor.Hardware.Protocol_Base, IConnectable
    {
        #region constructors and destructors
        public Protocol_Ralvidor_USBN(DeviceDescription Description)
            : base(Description)
        {
            // Resources of any other type keep their existing settings.
            if (Description.Resource is Resource_MultiChannel)
            {
                (Description.Resource as Resource_MultiChannel).DataBuffer.BytesMax = 256000;
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 500;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 1000;
            }
        }
        #endregion

        #region methods
        bool IConnectable.Open()
        {
            return (true);
        }
        
        bool IConnectable.Close(bool ShutDown)
        {
            return (true);
        }

        bool IConnectable.List(ref System.Collections.Generic.List<DeviceDescription> Descriptions)
        {
            return (true);
        }

        #endregion
    }
}
