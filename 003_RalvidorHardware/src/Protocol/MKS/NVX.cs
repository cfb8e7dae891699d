/*
 * Declares P/Invoke entry points into a native acquisition library, plus managed structs whose
 * explicit offsets match the native records passed by reference. Calls other than GetCount and
 * GetId take an int device Id; GetId takes a uint number instead. Every call returns an int result
 * code, and Errors.OK is 0. The DataTick structs give two views of one sample record: a byte view,
 * and an Int32 channel view followed by status and counter words, with one variant per channel
 * count. NVXLibraryAvailable tests whether the library and its GetCount entry point can be loaded.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralvidor.Hardware.Protocol.MKS
{
    internal class NVX
    {
        /// <summary>
        /// DllImport resolves this name at the first call of a method, so a missing library shows
        /// up only then.
        /// </summary>
        private const string LibraryName = "nvxmcs.dll";

        /// <summary>
        /// Result codes of the library calls; 0 is success.
        /// </summary>
        public enum Errors
        {
            OK = 0,
        }

        [DllImport(LibraryName, EntryPoint = "NVXGetCount", CharSet = CharSet.Auto)]
        public static extern int GetCount();

        [DllImport(LibraryName, EntryPoint = "NVXGetId")]
        public static extern int GetId(uint Number);

        [DllImport(LibraryName, EntryPoint = "NVXOpen")]
        public static extern int Open(int Id);

        [DllImport(LibraryName, EntryPoint = "NVXClose")]
        public static extern int Close(int Id);


        [DllImport(LibraryName, EntryPoint = "NVXStart")]
        public static extern int Start(int Id);

        [DllImport(LibraryName, EntryPoint = "NVXStop")]
        public static extern int Stop(int Id);

        /// <summary>
        /// Buffer is an unmanaged address, so the memory must be pinned or unmanaged for the whole
        /// call.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "NVXGetData")]
        public static extern int GetData(int Id, IntPtr Buffer, uint Size);


        [DllImport(LibraryName, EntryPoint = "NVXGetInformation")]
        public static extern int GetInformation(int Id, ref Information info);

        [DllImport(LibraryName, EntryPoint = "NVXGetProperty")]
        public static extern int GetProperty(int Id, ref Property Property);

        [DllImport(LibraryName, EntryPoint = "NVXGetPossibility")]
        public static extern int GetPossibility(int Id, ref t_Possibility Possibility);


        [DllImport(LibraryName, EntryPoint = "NVXStartImpedance")]
        public static extern int StartImpedance(int Id);

        [DllImport(LibraryName, EntryPoint = "NVXStopImpedance")]
        public static extern int StopImpedance(int Id);

        [DllImport(LibraryName, EntryPoint = "NVXGetImpedance")]
        public static extern int GetImpedanceValues(int Id, ref ImpedanceBuffer buffer, uint Size);


        [DllImport(LibraryName, EntryPoint = "NVXStartTest")]
        public static extern int StartTestSignal(int Id, uint Mode);

        [DllImport(LibraryName, EntryPoint = "NVXStopTest")]
        public static extern int StopTestSignal(int Id);

        /// <summary>
        /// By default bool is marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "NVXSetOut")]
        public static extern int SetOut(int Id, bool State);


        [DllImport(LibraryName, EntryPoint = "NVXGetDataMode")]
        public static extern int GetDataMode(int Id, ref uint Mode);

        [DllImport(LibraryName, EntryPoint = "NVXSetDataMode")]
        public static extern int SetDataMode(int Id, uint Mode, ref DataSettings Settings);


        /// <summary>
        /// Number of entries in each channel array of DataSettings; it equals
        /// DataSettingsChannelCount below.
        /// </summary>
        const int SELECT_CHANNEL_COUNT = 24;


        /// <summary>
        /// 24 bytes in all: two Int32 values, then eight Int16 date and time parts at offsets 8 to
        /// 22.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Information
        {
            [FieldOffset(0)]
            public Int32 Model;
            [FieldOffset(4)]
            public Int32 SerialNumber;
            [FieldOffset(8)]
            public Int16 DT_Year;
            [FieldOffset(10)]
            public Int16 DT_Month;
            [FieldOffset(12)]
            public Int16 DT_DayOfWeek;
            [FieldOffset(14)]
            public Int16 DT_Day;
            [FieldOffset(16)]
            public Int16 DT_Hour;
            [FieldOffset(18)]
            public Int16 DT_Minute;
            [FieldOffset(20)]
            public Int16 DT_Second;
            [FieldOffset(22)]
            public Int16 DT_Millisecond;
        }
        /// <summary>
        /// Six floats, 24 bytes, with each EEG value followed by its Aux counterpart.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Property
        {
            [FieldOffset(0)]
            public float RateEeg;
            [FieldOffset(4)]
            public float RateAux;
            [FieldOffset(8)]
            public float ResolutionEeg;
            [FieldOffset(12)]
            public float ResolutionAux;
            [FieldOffset(16)]
            public float RangeEeg;
            [FieldOffset(20)]
            public float RangeAux;
        }
        /// <summary>
        /// 98 bytes with Pack = 1: DataRate at offset 0, then 24 UInt16 main-channel entries at 2
        /// to 49, then 24 diff-channel entries at 50 to 97.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public unsafe struct DataSettings
        {
            [FieldOffset(0)]
            public UInt16 DataRate;

            /// <summary>
            /// This nested struct emulates a fixed array. The Size attribute reserves 48 bytes,
            /// only the first UInt16 has a name, and the others are reached through a pointer to
            /// FixedElementField.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = SELECT_CHANNEL_COUNT * sizeof(UInt16), Pack = 1)]
            public struct __MainChannel_e__FixedBuffer
            {
                public UInt16 FixedElementField;
            }

            [FieldOffset(2)]
            public __MainChannel_e__FixedBuffer MainChannel;

            [StructLayout(LayoutKind.Sequential, Size = SELECT_CHANNEL_COUNT * sizeof(UInt16), Pack = 1)]
            public struct __DiffChannel_e__FixedBuffer
            {
                public UInt16 FixedElementField;
            }

            /// <summary>
            /// 2 + 24 * 2 = 50, which is just past MainChannel.
            /// </summary>
            [FieldOffset(2 + SELECT_CHANNEL_COUNT * sizeof(UInt16))]
            public __DiffChannel_e__FixedBuffer DiffChannel;
        }
        
        [StructLayout(LayoutKind.Explicit)]
        public unsafe struct ImpedanceBuffer
        {
            /// <summary>
            /// 192 bytes hold 48 UInt32 impedance values, reached the same way from
            /// FixedElementField.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 192)]
            public struct __ImpedanceValue_e__FixedBuffer
            {
                public UInt32 FixedElementField;
            }

            [FieldOffset(0)]
            public __ImpedanceValue_e__FixedBuffer ImpedanceValue;
        }
        
        /// <summary>
        /// Seven Int32 fields, 28 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct t_Possibility
        {
            [FieldOffset(0)]
            public Int32 EegChannelCount;
            [FieldOffset(4)]
            public Int32 AuxChannelCount;
            [FieldOffset(8)]
            public Int32 InTriggerCount;
            [FieldOffset(12)]
            public Int32 OutTriggerCount;
            [FieldOffset(16)]
            public Int32 XDisplayResolution;
            [FieldOffset(20)]
            public Int32 YDisplayResolution;
            /// <summary>
            /// UserMemorySize follows YDisplayResolution at offset 24, in its own four bytes.
            /// </summary>
            [FieldOffset(24)]
            public Int32 UserMemorySize;
        }

        public enum DataTickMode
        {
            Unknown,
            NVX52,
            NVX36,
            NVX24
        }

        /// <summary>
        /// Lets code ask a tick struct for its channel count; calling it through the interface on a
        /// struct value boxes a copy.
        /// </summary>
        public interface IDataTickAccess
        {
            int GetChannelCount();
        }

        public const int DataSettingsChannelCount = 24;

        /// <summary>
        /// Count Int32 channels, then Status and Counter: 52 * 4 = 208 bytes of channels, Status at
        /// 208 and Counter at 212, 216 bytes in all. DataByte and DataInt both start at 0, so the
        /// same bytes can be read raw or as channel values.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public unsafe struct DataTick52 : IDataTickAccess
        {
            public const int Count = 52;

            [StructLayout(LayoutKind.Sequential, Size = Count * sizeof(Int32) + 2 * sizeof(UInt32), Pack = 1)]
            public struct __DataByte_e__FixedBuffer
            {
                public byte FixedElementField;
            }

            [FieldOffset(0)]
            public __DataByte_e__FixedBuffer DataByte;

            [StructLayout(LayoutKind.Sequential, Size = Count * sizeof(Int32), Pack = 1)]
            public struct __DataInt_e__FixedBuffer
            {
                public Int32 FixedElementField;
            }

            [FieldOffset(0)]
            public __DataInt_e__FixedBuffer DataInt;

            [FieldOffset(Count * sizeof(Int32))]
            public UInt32 Status;

            [FieldOffset(Count * sizeof(Int32) + sizeof(UInt32))]
            public UInt32 Counter;

            int IDataTickAccess.GetChannelCount() => Count;
        }

        /// <summary>
        /// Same layout with 36 channels: Status at 144, Counter at 148, 152 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public unsafe struct DataTick36 : IDataTickAccess
        {
            public const int Count = 36;

            [StructLayout(LayoutKind.Sequential, Size = Count * sizeof(Int32) + 2 * sizeof(UInt32), Pack = 1)]
            public struct __DataByte_e__FixedBuffer
            {
                public byte FixedElementField;
            }

            [FieldOffset(0)]
            public __DataByte_e__FixedBuffer DataByte;

            [StructLayout(LayoutKind.Sequential, Size = Count * sizeof(Int32), Pack = 1)]
            public struct __DataInt_e__FixedBuffer
            {
                public Int32 FixedElementField;
            }

            [FieldOffset(0)]
            public __DataInt_e__FixedBuffer DataInt;

            [FieldOffset(Count * sizeof(Int32))]
            public UInt32 Status;

            [FieldOffset(Count * sizeof(Int32) + sizeof(UInt32))]
            public UInt32 Counter;

            int IDataTickAccess.GetChannelCount() => Count;
        }

        /// <summary>
        /// Same layout with 24 channels: Status at 96, Counter at 100, 104 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public unsafe struct DataTick24 : IDataTickAccess
        {
            public const int Count = 24;

            [StructLayout(LayoutKind.Sequential, Size = Count * sizeof(Int32) + 2 * sizeof(UInt32), Pack = 1)]
            public struct __DataByte_e__FixedBuffer
            {
                public byte FixedElementField;
            }

            [FieldOffset(0)]
            public __DataByte_e__FixedBuffer DataByte;

            [StructLayout(LayoutKind.Sequential, Size = Count * sizeof(Int32), Pack = 1)]
            public struct __DataInt_e__FixedBuffer
            {
                public Int32 FixedElementField;
            }

            [FieldOffset(0)]
            public __DataInt_e__FixedBuffer DataInt;

            [FieldOffset(Count * sizeof(Int32))]
            public UInt32 Status;

            [FieldOffset(Count * sizeof(Int32) + sizeof(UInt32))]
            public UInt32 Counter;

            int IDataTickAccess.GetChannelCount() => Count;
        }

        /// <summary>
        /// Calling GetCount makes the runtime load the library and bind that entry point; the count
        /// it returns is discarded.
        /// </summary>
        private static void AccessObject() => GetCount();

        /// <summary>
        /// True whenever GetCount can be called, whatever count it returns. A missing library or
        /// entry point throws DllNotFoundException or EntryPointNotFoundException, which is caught
        /// and gives false. Each read of the property makes the native call again.
        /// </summary>
        public static bool NVXLibraryAvailable
        {
            get
            {
                try
                {
                    AccessObject();
                    return true;
                }
                catch (Exception)
                {

                }

                return false;
            }
        }
    }
}
