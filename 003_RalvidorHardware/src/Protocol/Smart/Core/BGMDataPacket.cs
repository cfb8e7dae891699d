using System;


using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;


namespace Ralvidor.Hardware.Protocol.Smart.Core
{
    /// <summary>
    /// <para> BGM packet description class includes: </para>
    /// <para> Packet - array of bytes, general packet </para>
    /// <para> Delta time from start to current packet </para>
    /// <para> NULL pointer correction packet is a packet where we should skip sorting because time mark is invalid and have to be replaced with NULL </para>
    /// </summary>
    class BGMDataPacket
    {
        // Smart device without NULL pointers is default
        internal const UInt16 NULL_PTR_CORRECTION = 0xffff;
        /// <summary> BGM data packet</summary>
        internal byte[] data;
        /// <summary>
        /// Time offset from the start to this packet; it is 0 until assigned.
        /// </summary>
        internal UInt32 delta;
        /// <summary>
        /// <para> 0 - if should be placed between the Null_ptr_corrections packets</para>
        /// <para> 1 - can be placed anywhere (after standard packet after corresponding packet) </para>
        /// </summary>
        internal UInt16 ptrCorrection;


        /// <summary>
        /// The array is stored by reference, not copied. The correction value defaults to
        /// NULL_PTR_CORRECTION, marking a packet with no NULL-pointer correction.
        /// </summary>
        internal BGMDataPacket(byte[] data)
        {
            this.data = data;
            this.delta = 0;
            ptrCorrection = NULL_PTR_CORRECTION;
        }
    }
}
