/*
 * Exposes a device description and a few buffers to remoting clients through a MarshalByRefObject.
 * Most of its operations are fixed answers: Start, Stop, Setup, Scan and Grab return true, the
 * emitter methods report none, and two data methods leave their ref arguments unchanged. The
 * description, both offsets and the data buffer are static, so every instance reads and writes the
 * same values through its instance properties. Only the device ID and hardware class calls read
 * real data, and they take it from that shared description.
 */
using Ralvidor.Essentials;
using System;

namespace Ralvidor.Hardware
{
    public class RemoteProtocolParasite : MarshalByRefObject
    {
        /// <summary>
        /// Static, so setting Description on any instance changes it for all instances.
        /// </summary>
        private static DeviceDescription description;

        public DeviceDescription Description
        {
            get { return description; }
            set { description = value; }
        }

        public static string RemotePath = "http://host.example";
        public static int ConnectionPort = 32469;
        public static string ServiceName = "EEG9RemoteProtocolParasite.soap";

        public RemoteProtocolParasite()
        {
            // The field initializer for ParaBufferSize runs before this body, so the buffer gets
            // 100000 ints. Because the buffer is static, each new instance replaces the buffer
            // seen by all the others.
            parasitedata = new int[ParaBufferSize];
        }

        /// <summary>
        /// Both offsets are shared by all instances; IsAvailable sets both back to zero before
        /// returning true.
        /// </summary>
        private static int offset = 0;
        private static int prevoffset = 0;
        /// <summary>
        /// IsAvailable
        /// </summary>
        /// <returns></returns>
        public bool IsAvailable() { offset = 0; prevoffset = 0; return true; }

        /// <summary>
        /// Offset property
        /// </summary>
        public int Offset
        { get { return offset; } set { offset = value; } }

        /// <summary>
        /// PrevOffset property
        /// </summary>
        public int PrevOffset
        { get { return prevoffset; } set { prevoffset = value; } }

        /// <summary>
        /// GetSynchronized_Data method
        /// </summary>
        /// <param name="data"></param>
        /// <param name="Ticks"></param>
        public void GetSynchronized_Data(ref int[] data, int Ticks)
        {
        }

        //////////////////////////////

        /// <summary>
        /// Start method
        /// </summary>
        public bool Start() { return true; }

        /// <summary>
        /// Stop method
        /// </summary>
        public bool Stop() { return true; }

        /// <summary>
        /// Setup method
        /// </summary>
        public bool Setup() { return true; }

        /// <summary>
        /// Scan method
        /// </summary>
        public bool Scan() { return true; }

        /// <summary>
        /// Grab method
        /// </summary>
        public bool Grab() { return true; }

        //////////////////////////////
        /// <summary>
        /// GetSynchronized_DeviceID method
        /// </summary>
        /// <param name="Version"></param>
        /// <param name="SerialNumber"></param>
        public void GetSynchronized_DeviceID(ref int Version, ref string SerialNumber)
        {
            // Needs Description to be set with a Resource_MultiChannel resource; otherwise the
            // cast gives null and reading Version throws.
            Resource_MultiChannel resource = description.Resource as Resource_MultiChannel;
            Version = (int)resource.Version;
            SerialNumber = resource.SerialNumber;
        }

        /// <summary>
        /// GetSynchronized_HardwareClassID method
        /// </summary>
        /// <param name="HardwareClass"></param>
        public void GetSynchronized_HardwareClassID(ref HardwareClassID HardwareClass)
        {
            HardwareClass = description.HardwareClass;
        }

        /// <summary>
        /// GetSynchronized_InputConfiguration method
        /// </summary>
        /// <param name="InputHardwareChannelCountInternal"></param>
        /// <param name="InputHardwareChannelCountExternal"></param>
        /// <param name="CarrierSamplingFrequency"></param>
        /// <param name="PracticalSamplingFrequency"></param>
        public void GetSynchronized_InputConfiguration(ref int InputHardwareChannelCountInternal, ref int InputHardwareChannelCountExternal, ref int CarrierSamplingFrequency, ref int PracticalSamplingFrequency)
        {
            // The four ref arguments come back exactly as the caller passed them.
            return;
        }

        #region Emitters
        // Emitter methods
        public int GetSynchronized_EmitterDescriptionCount()
        {
            // With a count of 0, GetSynchronized_EmitterDescription returns null for every index.
            return 0;
        }

        public EmitterDescription GetSynchronized_EmitterDescription(int Index)
        {
            return null;
        }
        #endregion
        //	----------------	ParaBufferSize	----------------
        public int ParaBufferSize = 100000;
        /// <summary>
        /// Static, but reallocated by every constructor call.
        /// </summary>
        public static int[] parasitedata;
        public int ParaLength = 100;
    }
}
