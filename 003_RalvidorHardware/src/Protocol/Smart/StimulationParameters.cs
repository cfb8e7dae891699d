/*
 * Keeps the flash and sound stimulation settings of a Smart device in one 13-byte packed image and
 * builds the byte messages that carry them. Each property setter converts or clamps its value and
 * writes it both to a backing field and into its slot in that image, so the image always follows
 * the last assignment. SetFlashParameters and SetSoundParameters assign several properties at
 * once. Each returns a DeviceParameter id followed by the matching fields, with 16-bit values low
 * byte first. GetContents returns the raw image without an id.
 */
using System;

using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol.Smart
{
    /// <summary>
    /// This is parameter for stimulation 
    /// </summary>
    internal class StimulationParameters
    {

        #region Stimulation parameters
        /// <summary>
        /// Minimum Frequency value = 1 Hz
        /// </summary>
        public const int FlashFrequencyMin = 1;
        /// <summary>
        /// Maximum frequency value = 60 Hz
        /// </summary>
        public const int FlashFrequencyMax = 60;

        /// <summary>
        /// Explicit layout overlays the named fields on the contents array. The offsets are
        /// flashChannels 0, flashLength 1, flashPeriod 2–3, soundChannels 4, soundTone 5–6,
        /// soundLength 7–8, soundPeriod 9–10, soundAmplitude 11 and soundFront 12, which fills
        /// exactly Length bytes. The bytes of each short inside contents follow the host's byte
        /// order.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
        private struct StimulParams
        {
            public const int Length = 13;
            [System.Runtime.InteropServices.FieldOffset(0)] public unsafe fixed byte contents[Length];
            public const int flashChannelsOffset = 0;
            [System.Runtime.InteropServices.FieldOffset(flashChannelsOffset)] public byte flashChannels;
            public const int flashLengthOffset = 1;
            [System.Runtime.InteropServices.FieldOffset(flashLengthOffset)] public byte flashLength;
            public const int flashPeriodOffset = flashLengthOffset + 1;
            [System.Runtime.InteropServices.FieldOffset(flashPeriodOffset)] public short flashPeriod;
            public const int soundChannelsOffset = 4;
            [System.Runtime.InteropServices.FieldOffset(soundChannelsOffset)] public byte soundChannels;
            [System.Runtime.InteropServices.FieldOffset(soundChannelsOffset + 1)] public short soundTone;
            [System.Runtime.InteropServices.FieldOffset(soundChannelsOffset + 3)] public short soundLength;
            [System.Runtime.InteropServices.FieldOffset(soundChannelsOffset + 5)] public short soundPeriod;
            [System.Runtime.InteropServices.FieldOffset(soundChannelsOffset + 7)] public byte soundAmplitude;
            [System.Runtime.InteropServices.FieldOffset(soundChannelsOffset + 8)] public byte soundFront;

        };

        #endregion

        private StimulParams par;
        private Double SamplingFrequency;

        /// <summary>
        /// Defaults are applied through the same setters so that every slot of the image is filled
        /// from the start. The returned messages are discarded here.
        /// </summary>
        public StimulationParameters(Double SamplingFrequency)
        {
            this.SamplingFrequency = SamplingFrequency;
            SetFlashParameters(10, StimPower.High3, StimPattern.All);
            SetSoundParameters(3, 1000, 1000, 2000, 0, 10);

        }

        /// <summary>
        /// Set flash parameters
        /// </summary>
        /// <param name="Frequency">Frequency from 1 to 60 Hz</param>
        /// <param name="Power"><see cref="StimPower"/></param>
        /// <param name="Pattern"><see cref="StimPattern"/></param>
        /// <returns>Bytes according parameters</returns>
        public Byte[] SetFlashParameters(Int32 Frequency, StimPower Power, StimPattern Pattern)
        {
             // The setters fill par, so the message below has to be built after them. Example:
             // Frequency 10 gives period 100, which is sent as 0x64, 0x00.
             FlashFrequency = Frequency;
            FlashPower = Power;
            FlashPattern = Pattern;

            // Sync set
            return new byte[]{ (byte)DeviceParameter.StimulParams, 
                par.flashChannels, 
                par.flashLength, 
                (byte)(par.flashPeriod & 0xFF), 
                (byte)((par.flashPeriod & 0xFF00) >> 8) 
            };
        }

        /// <summary>
        /// Set sound parameters 
        /// </summary>
        /// <param name="SoundChannels">Channels 0 - off 1 - tone 2 - both</param>
        /// <param name="SoundTone"> Tone frequency from 10 to 5000 Hz</param>
        /// <param name="SoundLength">Length of sound burst</param>
        /// <param name="SoundPeriod"></param>
        /// <param name="SoundAmplitude"></param>
        /// <param name="SoundFront"></param>
        /// <returns></returns>
        public Byte[] SetSoundParameters(Byte SoundChannels, Int16 SoundTone, Int16 SoundLength, Int16 SoundPeriod, Byte SoundAmplitude, Byte SoundFront)
        {
            // Sound values are stored with no range checks. The message is 11 bytes: id, channels,
            // tone, length and period as low/high byte pairs, then amplitude and front. For
            // example, SoundTone 1000 (0x03E8) is sent as 0xE8, 0x03.
            this.SoundChannels = SoundChannels;
            this.SoundTone = SoundTone;
            this.SoundLength = SoundLength;
            this.SoundPeriod = SoundPeriod;
            this.SoundAmplitude = SoundAmplitude;
            this.SoundFront = SoundFront;

            // Sync set
            return new byte[]{ (byte)DeviceParameter.SoundParams, 
                par.soundChannels, 
                (byte)(par.soundTone & 0xFF), 
                (byte)((par.soundTone & 0xFF00) >> 8),
                (byte)(par.soundLength & 0xFF), 
                (byte)((par.soundLength & 0xFF00) >> 8),
                (byte)(par.soundPeriod & 0xFF), 
                (byte)((par.soundPeriod & 0xFF00) >> 8),
                par.soundAmplitude,
                par.soundFront,
            };
        }

        /// <summary>
        /// Starts at Int32.MaxValue; the constructor replaces it when it assigns a pattern through
        /// FlashPattern.
        /// </summary>
        StimPattern _flashPattern = (StimPattern)Int32.MaxValue;

        /// <summary>
        /// Get or set stimulation pattern for flash <see cref="StimPattern"/>
        /// </summary>
        public StimPattern FlashPattern
        {
            get { return _flashPattern; }
            set
            {
                // Bits outside StimPattern.All are dropped. flashChannels is rebuilt from zero on
                // every assignment, with Left and Right each setting their own DeviceFlags bit
                // when present.
                value = value & (StimPattern)(StimPattern.All);
                par.flashChannels = 0;
                if (((value & StimPattern.Left) > StimPattern.Off)) par.flashChannels |= (byte)DeviceFlags.Left;
                if (((value & StimPattern.Right) > StimPattern.Off)) par.flashChannels |= (byte)DeviceFlags.Right;
                _flashPattern = value;
            }
        }

        /// <summary>
        /// Off, Low1, Medium2 and High3 map to 0x02, 0x05, 0x07 and 0x0A; any other value falls
        /// back to the High3 length.
        /// </summary>
        private Byte FlashPowerToFlashLength(StimPower power)
        {
            switch (power)
            {
                case StimPower.Off: return (byte)0x02;
                case StimPower.Low1: return (byte)0x05;
                case StimPower.Medium2: return (byte)0x07;
                case StimPower.High3: return (byte)0x0A;
            }
            return (byte)0x0A;
        }

        StimPower _flashPower = StimPower.High3;

        /// <summary>
        /// Get or set strengthened of flash
        /// </summary>
        public StimPower FlashPower
        {
            get { return _flashPower; }
            set
            {
                par.flashLength = FlashPowerToFlashLength(value);
                _flashPower = value;
            }
        }

        Int32 _flashFrequency = 10;
        /// <summary>
        /// Frequency of flash in Hz
        /// </summary>
        public Int32 FlashFrequency
        {
            get { return _flashFrequency; }
            set
            {
                // The frequency is clamped to 1–60, and the period is 1000 divided by it,
                // truncated. For example, 60 gives 16, 7 gives 142, and 0 is raised to 1, giving
                // 1000.
                if (value < FlashFrequencyMin) value = FlashFrequencyMin;
                if (value > FlashFrequencyMax) value = FlashFrequencyMax;
                par.flashPeriod = (short)(1000.0 / value);
                _flashFrequency = value;
            }
        }

        /// <summary>
        /// The sound properties pass values straight into the image without validation, so the
        /// caller is responsible for their ranges.
        /// </summary>
        Byte _soundChannels = 3;
        public Byte SoundChannels
        {
            get { return _soundChannels; }
            set
            {
                par.soundChannels = value;
                _soundChannels = value;
            }
        }

        Int16 _soundTone = 1;
        public Int16 SoundTone
        {
            get { return _soundTone; }
            set
            {
                par.soundTone = value;
                _soundTone = value;
            }
        }

        Int16 _soundLength = 1;
        public Int16 SoundLength
        {
            get { return _soundLength; }
            set
            {
                par.soundLength = value;
                _soundLength = value;
            }
        }

        Int16 _soundPeriod = 1;
        public Int16 SoundPeriod
        {
            get { return _soundPeriod; }
            set
            {
                par.soundPeriod = value;
                _soundPeriod = value;
            }
        }

        Byte _soundAmplitude = 0;
        public Byte SoundAmplitude
        {
            get { return _soundAmplitude; }
            set
            {
                par.soundAmplitude = value;
                _soundAmplitude = value;
            }
        }

        Byte _soundFront = 0;
        public Byte SoundFront
        {
            get { return _soundFront; }
            set
            {
                par.soundFront = value;
                _soundFront = value;
            }
        }



        /// <summary>
        /// Copies all 13 bytes of the image in layout order. Unlike the Set methods, the result has
        /// no parameter id, and its 16-bit fields appear in host byte order; fixed pins the field's
        /// buffer during the copy.
        /// </summary>
        public unsafe Byte[] GetContents()
        {
            Byte[] res = new Byte[StimulParams.Length];


            fixed (Byte* alp = par.contents)
            {
                for (Int32 i = 0; i < StimulParams.Length; i++)
                {
                    res[i] = alp[i];
                }
            }
            return res;
        }


    }
}
