namespace Ralvidor.ERP
{
    using SlimDX.Multimedia;
    using SlimDX.XAudio2;
    using System;
    using System.IO;

    /// <summary>
    /// Plain data holder for one loaded sound. The constructor sets only the buffer, format, file
    /// name and matrix, so Length, Delay and ResultWavStream keep their default values until other
    /// code fills them in.
    /// </summary>
    public class SoundDescription
    {
        public AudioBuffer Buffer;
        public string FileName;
        public WaveFormat Format;   // this format specifies sampleRate and (Stereo/Mono);
        public TimeSpan Length;

        public Double Delay;

        public MemoryStream ResultWavStream;

        public float[] Matrix;

        public SoundDescription(AudioBuffer inBuffer,
            WaveFormat inFormat,
            string inFileName,
            float[] matrix = null)
        {
            Buffer = inBuffer;
            Format = inFormat;
            FileName = inFileName;
            Matrix = matrix; // Matrix can be "null"
        }
    }
}
