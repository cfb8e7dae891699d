/*
 * Builds one-byte stimulator commands whose top two bits tag the setting: 0x40 frequency, 0x80
 * power, 0xC0 mode. Pattern bytes carry only bits 2–5.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware {
	public static class StimOperations {
		const int RalvidorFlashStimFrequencyMax = 50;

		/// <summary>
		/// Only bits 2–5 are kept, and an empty selection becomes all four. With the local flag at
		/// zero the bits return in their original positions, so 0x0C gives 0x0C.
		/// </summary>
		public static byte ProcessPattern(byte bymask) {
			int RalvidorFlashStimDeviceMask = 0;
			bymask &= 0x3C;
			if (bymask == 0) bymask = 0x3C;
			byte v = (byte)((bymask & 0x04) > 0 ? 1 : 0);
			byte s = (byte)((bymask & 0x08) > 0 ? 1 : 0);
			byte f = (byte)((bymask & 0x10) > 0 ? 1 : 0);
			byte t = (byte)((bymask & 0x20) > 0 ? 1 : 0);
			if (RalvidorFlashStimDeviceMask != 0) {
				bymask = (byte)((f << 2) | (t << 3) | (v << 4) | (s << 5));
			} else {
				bymask = (byte)((v << 2) | (s << 3) | (f << 4) | (t << 5));
			}
			return bymask;
		}

		public static byte GetStimFreqCode(int Frequency) {
			const byte WordId = 0x40;
			// Clamping keeps the value below 64 so it stays clear of the identifier bits; 60
			// becomes 50, giving 0x72.
			if (Frequency > RalvidorFlashStimFrequencyMax) Frequency = RalvidorFlashStimFrequencyMax;
			return (byte)(WordId | Frequency);
		}

		public static byte GetStimPowerCode(StimPower Power, int SamplingFrequency) {
			const byte WordId = 0x80;
			// Unlisted power values keep level 4.
			int v = 4;
			switch (Power) {
				case StimPower.LowPower: v = 1; break;
				case StimPower.MidPower: v = 2; break;
				case StimPower.HighPower: v = 3; break;
			}
			byte pow = 0;
			switch (SamplingFrequency) {
				case 125:
					pow = (byte)(v * 4); break;
				case 200:
					pow = (byte)(v * 6.4); break;
				case 250:
					pow = (byte)(v * 8); break;
				default:
					pow = (byte)(v * 16); break;
			}
			// The scaled level is capped to six bits. HighPower at 200 gives 19, while level 4
			// times 16 gives 64 and becomes 63.
			if (pow >= 64) pow = 63;
			byte data = (byte)(WordId | pow);
			return data;
		}

		public static byte GetStimModeCode(StimMode Mode) {
			// Unlisted modes leave the low bits zero, returning 0xC0.
			byte data = 0xc0;
			switch (Mode) {
				case StimMode.InfiniteBursts:
					data |= 0x03;
					break;
				case StimMode.FiniteBursts:
					data |= 0x02;
					break;
				case StimMode.SingleBurst:
					data |= 0x01;
					break;
			}
			return data;
		}

		public static byte GetStimPatternCode(StimPattern Pattern) {
			byte mask = 0;
			switch (Pattern) {
				case StimPattern.RightEye: mask = 0x0C; break;
				case StimPattern.LeftEye: mask = 0x30; break;
				case StimPattern.Both:
				default: mask = 0x3C; break;
			}
			return ProcessPattern(mask);
		}
	}
}
