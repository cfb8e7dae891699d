using System;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// Serializable, so every field not marked NonSerialized is part of the stored form. Renaming
	/// or retyping a field changes what gets written and read back.
	/// </summary>
	[Serializable]
	public class EmitterDescription
	{
		// Static members (must be stored into EPH file)
		public int DeviceIndex;					// To reference GUI device description
		public UID UID;							// EEG Smart-cap channel description
		public int HardwareIndex;				// Hardware channel index in MAIN Package
		public double SamplingFrequency;		// [Hz]
		public int Align;						// 0 - none, 1 - left-aligned, 2 - right-aligned
		public ReferentOperationMode RefMode;	// 0 - joined, 65536 - separate, 1048576 - reference, 1114112 - A1, 1179648 - A2, 16777216 - custom, 1376256 - joined A1A2
		public int BytesPerSample;				// 1, 2, 3, 4
		public int BitsPerSample;				// resolution: 8, 12, 16, 24
		public float UnitsPerSample;			// [uV] e.g. "8192" in 24-bit
		public double HardLowPass;				// low pass filter slope in DSP [Hz]
		public double HardHighPass;				// high pass filter slope in DSP [Hz]
		public double HardNotch;				// notch filter cut-off in DSP [Hz]
		public int FilterSetIndex;				// filter set for AC/DC bands [0..15]
		public int PaletteIndex;				// section color index [0..5]

		// Dynamic parameters (recreate after loading EPH file)
		public double AmplitudeValue;			// initial amplitude scaling [uV]
		public double ShiftValue;				// baseline shift between original and aligned channels [uV]

		// CalEntry fields (must be stored into EPH file)
		public float ROriginal;					// [Ohm]
		public float RCorrected;				// [Ohm]
		public byte Led;						// ON = R26 .. R37	OFF = N/C .. R25


		// Dynamic CalEntry link (recreate after loading EPH file)
		[NonSerialized]
		public Ralvidor.Calibration.CalEntry CalEntryLink = null;

		// Dynamic hardware values (recreate after loading EPH file)
		public double ImpedancePreliminaryValue;	// impedance before averaging [kOhm]
		public double ImpedanceResultValue;		// impedance shown [kOhm]
		public int InfoValue;					// last service value of an info channel (pulse, saturation, accelerometer)
		public int CodingMode;					// sample coding of the channel, 0 - plain
		public bool NeutralAffected = true;		// the neutral electrode takes part in this channel's impedance

		// Arithmetic member (for statistic in MIE mode)
		public double Sum = 0;
		/// <summary>
		/// Sum / SumCount gives the mean. While SumCount is 0 nothing has been accumulated, and the
		/// division is undefined.
		/// </summary>
		public int SumCount = 0;

		// Reversible members
		public bool IsPresent_InMontage;		// may be out if GUI-channel if montage were changed


		/// <summary>
		/// Only the UID is supplied. Every other field starts at a neutral default and must be
		/// filled in before the channel is used.
		/// </summary>
		public EmitterDescription(UID UID)
		{
			this.UID                = UID;
			// Stays -1 until the channel is mapped to a hardware channel, because 0 is a valid
			// index.
			HardwareIndex			= -1;
			SamplingFrequency       = 0;
			Align                   = 0;
			RefMode                 = ReferentOperationMode.Joined;
			// The default sample layout is 16 bits in 2 bytes, with a scale of 1.0 unit per
			// sample.
			BytesPerSample          = 2;
			BitsPerSample           = 16; 
			UnitsPerSample          = 1.0F;
			HardLowPass             = 0.0;
			HardHighPass            = 0.0;
			HardNotch               = 0.0;
			FilterSetIndex          = 0;
			DeviceIndex             = 0;
			CalEntryLink            = null;
			AmplitudeValue			= 0.0;
			ShiftValue				= 0.0;
			PaletteIndex			= 0;
			ROriginal				= 0f;
			RCorrected				= 0f;
			Led						= 0;
			// A new channel counts as part of the montage until a montage change clears this flag.
			IsPresent_InMontage     = true;
		}

		/// <summary>
		/// Short debug text, e.g. the UID followed by "  HI: 3 PIM: True". The double space comes
		/// from the two separate appends.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.Append(this.UID);
			s.Append(" ");
			s.Append(" HI: ");
			s.Append(this.HardwareIndex);
			s.Append( " PIM: " + this.IsPresent_InMontage);
			return s.ToString();
		}
	}
}
