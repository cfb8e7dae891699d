/*
 * Shared names and timing limits for ERP tests, with the stimulus limits in milliseconds. Apart
 * from the constants, these are static fields that code can change at run time.
 */
using Ralvidor.CommonData.ERP;
using System;

namespace Ralvidor.ERP.Data
{
	public class ErpConst
    {
        public const string AudioTestName = "AudioTestName";
        public const string AudioName = "AudioName";
        public const string SemaphoreStr = @"{2E6D43D1-B8A0-4BFC-A961-595A7A41453C}";

		public const string ERPProcessName = "ERP";

		public static int MaxDelay = 30;

		public static int FirstStimulOffset = 100;
		public static int MinAudoStimulLength = 50;
		public static int MinVisualStimulLength = 100;
		/// <summary>
		/// This is set on its own, so changing MinVisualStimulLength does not update it.
		/// </summary>
		public static TimeSpan MinVisualStimulLengthSpan = TimeSpan.FromMilliseconds(100);

		public static int MainAudioChannel = 0;
		public const int ErpAnaliseWindowInMs = 50;
	}
}
