/*
 * Copies a time range of a WAV into a new file with the same format. The path overload loads the
 * whole file into memory and hands it to the stream overload. That overload turns both times into
 * byte offsets in the audio data and passes them to the private copy loop. cutFromEnd is used as
 * the end position of the range, not as an amount removed from the end.
 */
using System;
using NAudio.Wave;

namespace Ralvidor.ERP
{
    public static class WavFileUtils
    {
     public static void TrimWavFile(string inPath, string outPath, TimeSpan cutFromStart, TimeSpan cutFromEnd)
        {
            TrimWavFile(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(inPath)), outPath, cutFromStart, cutFromEnd);
        }

        public static void TrimWavFile(System.IO.Stream inFile, string outPath, TimeSpan cutFromStart, TimeSpan cutFromEnd)
        {
            using (WaveFileReader reader = new WaveFileReader(inFile))
            {
                using (WaveFileWriter writer = new WaveFileWriter(outPath, reader.WaveFormat))
                {
                    double bytesPerMillisecond = reader.WaveFormat.AverageBytesPerSecond / 1000.0;

                    // Offsets are rounded up, then down to a whole frame. Example: 500 ms at
                    // 352800 bytes per second gives 176400, already a multiple of 8.
                    int startPos = (int)Math.Ceiling(cutFromStart.TotalMilliseconds * bytesPerMillisecond);
                    startPos = startPos - startPos % reader.WaveFormat.BlockAlign;

                    int endPos = (int)Math.Ceiling(cutFromEnd.TotalMilliseconds * bytesPerMillisecond);
                    endPos = endPos - endPos % reader.WaveFormat.BlockAlign;
                    // Clamping to the data length makes a range past the end copy up to the last
                    // byte.
                    int endP = (int)Math.Min(reader.Length, endPos);

                    TrimWavFile(reader, writer, startPos, endP);
                }
            }
        }

        private static void TrimWavFile(WaveFileReader reader, WaveFileWriter writer, int startPos, int endPos)
        {
            reader.Position = startPos;
            byte[] buffer = new byte[1024];
            while (reader.Position < endPos)
            {
                int bytesRequired = (int)(endPos - reader.Position);
                if (bytesRequired > 0)
                {
                    int bytesToRead = Math.Min(bytesRequired, buffer.Length);
                    int bytesRead = reader.Read(buffer, 0, bytesToRead);
                    if (bytesRead > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
    }
}
