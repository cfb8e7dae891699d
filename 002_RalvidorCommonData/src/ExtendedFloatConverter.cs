/*
 * Turns a ten-byte extended floating value into a double. The bytes are copied into an explicitly
 * laid-out struct with overlapping fields, the bits are rearranged with masks and shifts, and the
 * result is read back as a double.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralvidor.CommonData
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public unsafe struct ExtendedFloatConverter
    {
        private class ExtendedToDoubleException : SystemException
        {
            public ExtendedToDoubleException(string Message)
                : base(Message)
            {
            }
        }
        
        /// <summary>
        /// The fields overlap: med covers bytes 1 to 8, and both low and d cover bytes 2 to 9, so
        /// the bits written to low are what d returns.
        /// </summary>
        [FieldOffset(0)]
        private fixed byte bytes[10];
        
        [FieldOffset(1)]
        private ulong med;

        [FieldOffset(2)]
        private ulong low;

        [FieldOffset(2)]
        private double d;

        /// <summary>
        /// Copies exactly ten bytes from the source, so the source must hold at least that many.
        /// </summary>
        private unsafe ExtendedFloatConverter(byte[] v)
        {
            low = 0;
            med = 0;
            d = 0.0;
            fixed (byte* ptr = v)
            {
                fixed (byte* ptr2 = bytes)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        ptr2[i] = ptr[i];
                    }
                }
            }
        }

        private unsafe ExtendedFloatConverter(byte* v_)
        {
            low = 0;
            med = 0;
            d = 0.0;
            fixed (byte* ptr = bytes)
            {
                for (int i = 0; i < 10; i++)
                {
                    ptr[i] = v_[i];
                }
            }
        }



        /// <summary>
        /// A null pointer raises the private exception; a null or empty array passed to the array
        /// overload also arrives here as a null pointer.
        /// </summary>
        public static unsafe double Convert(byte* v)
        {
            if (v == null)
            {
                throw new ExtendedToDoubleException("null array");
            }
            ExtendedFloatConverter extendedFloatConverter = new ExtendedFloatConverter(v);
            // One part comes from low, masked, shifted left and recombined with other bits of low;
            // the other comes from med, masked and shifted right. Their OR replaces low.
            ulong num = extendedFloatConverter.low & 18446462598732840960uL;
            num <<= 4;
            num = ((num & 4611686018427387903uL) | (extendedFloatConverter.low & 13835058055282163712uL));
            ulong value = extendedFloatConverter.med & 36028797018963967uL;
            value >>= 3;
            extendedFloatConverter.low = (num | value);
            return extendedFloatConverter.d;
        }

        public static unsafe double Convert(byte[] v)
        {
            fixed (byte* v2 = v)
            {
                return Convert(v2);
            }
        }
    }
}
