/*
 * Fills caller-supplied unmanaged byte buffers for C-style layouts by zeroing a range, writing a
 * null-terminated string in Encoding.Default, or writing an int's raw bytes, padding each with
 * zeros up to Length.
 */
using System;
using System.Linq;
using System.Text;

namespace Ralvidor.CommonData.BinarySerialization
{
    public static class ArrayProcessor
    {
        public unsafe static void NullifyArrayRange(
            Byte* Start, 
            int Length
            )
        {
            for (int i = 0; i < Length; i++ ) Start[i] = 0;
        }

        public unsafe static void GetCPPString(
            Byte* Start,
            String Text,
            int Length
            )
        {
            Byte[] bytes;
            bytes = Encoding.Default.GetBytes(Text);
            int i = 0;
            // At most Length-1 bytes are copied, so a zero terminator always remains; with Length
            // 4 and "abcdef", "abc" is copied and Start[3] becomes 0.
            for (; i < Math.Min(bytes.Length, Length-1); i++) Start[i] = bytes[i];
            for (; i < Length; i++) Start[i] = 0;
        }

        public unsafe static void GetCPPChar(
                Byte* Start,
                int Char,
                int Length
                )
        {
            Byte[] bytes;
            bytes = BitConverter.GetBytes(Char);
            int i = 0;
            // All four bytes of the int are written in the platform's byte order before
            // zero-filling resumes from index 4.
            for (; i < bytes.Length; i++) Start[i] = bytes[i];
            for (; i < Length; i++) Start[i] = 0;
        }
    }
}
