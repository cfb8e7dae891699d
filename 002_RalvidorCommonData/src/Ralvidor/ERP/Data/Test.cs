/*
 * Models one ERP test as read from and written to XML: a command protocol that refers to trials by
 * ID, pools of image, sound and text stimuli, responses and trials. Exposition totals the protocol
 * time, and UseSound and UseVisual report which modalities are in play. GetTestDescription
 * flattens the test into the common-data form with integer milliseconds, and IsDurationsValid
 * checks stimulus lengths and spacing. Lazily computed values are cached on first read, so the
 * lists should be fully loaded before then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Ralvidor.ERP.Data.Commands;
using System.Xml;
using Ralvidor.CommonData;
using System.IO;
using Ralvidor.CommonData.XmlSerialization;
using Ralvidor.CommonData.ERP;
using Ralvidor.CommonData.Logging;
using Ralvidor.CommonData.ERP.Data;
using Ralvidor.ERP.Data;

namespace Ralvidor.ERP.Data
{
	[Serializable]
	public class Test
    {
        public sealed class TestTypes
        {
            public static readonly string Unknown = "Unknown";
            public static readonly string Kropotov = "Halvorsen";
            public static readonly string CheckerboardPattern = "CheckerboardPattern";
        }

        /// <summary>
        /// Each command subclass gets its own element name here, and a ProtocolCommand subclass
        /// missing from this list cannot be serialized in Commands.
        /// </summary>
        [XmlArrayItem(ElementName = "ShowImage", Type = typeof(ShowImageCommand))]
        [XmlArrayItem(ElementName = "StartTrial", Type = typeof(StartTrialCommand))]
        [XmlArrayItem(ElementName = "SetBackground", Type = typeof(SetBackgroundCommand))]
        [XmlArrayItem(ElementName = "Wait", Type = typeof(WaitCommand))]
        [XmlArrayItem(ElementName = "Pause", Type = typeof(PauseCommand))]
        public List<ProtocolCommand> Commands { get; set; }

        /// <summary>
        /// Computed from Commands and Trials and cached. A total of zero is recomputed on every
        /// read, and once a non-zero total is cached, later edits to Commands or Trials are not
        /// reflected.
        /// </summary>
        public TimeSpan Exposition
        {
            get
            {
                if (exposition == TimeSpan.Zero)
                {
                    exposition = GetExposition(Commands, Trials);
                }
                return exposition;
            }
        }

        /// <summary>
        /// Walks the protocol in order. Each StartTrialCommand adds the exposition of the first
        /// trial with a matching ID, or nothing if none matches; each WaitCommand adds its own
        /// exposition; other commands add nothing. Example: StartTrial A (a 2 s trial), Wait 500
        /// ms, then StartTrial A again gives 4.5 s.
        /// </summary>
        public static TimeSpan GetExposition(List<ProtocolCommand> commands, List<Trial> trials)
        {
            TimeSpan testExposition = System.TimeSpan.Zero;
            foreach (var pc in commands)
            {
                if (pc is StartTrialCommand)
                {
                    var comm = trials.FirstOrDefault(x => x.ID == (pc as StartTrialCommand).ID);
                    if (comm != null)
                    {
                        testExposition += comm.Exposition;
                    }
                }
                else if (pc is WaitCommand)
                {
                    testExposition += (pc as WaitCommand).Exposition;
                }
            }
            return testExposition;
        }
        
        [XmlArrayItem(ElementName = "Image")]
        public List<FileStimulus> Images { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
        
        [XmlAttribute]
        public int Version { get; set; }

        [XmlAttribute]
        public string TestType { get; set; }
        public List<Response> Responses { get; set; }

        [XmlArrayItem(ElementName = "Sound")]
        public List<FileStimulus> Sounds { get; set; }

		[XmlArrayItem(ElementName = "Text")]
		public List<TextStimulus> Texts { get; set; }

        [XmlAttribute]
        public string Thumbnail { get; set; }

        public List<Trial> Trials { get; set; }

        private TimeSpan exposition = TimeSpan.Zero;

        /// <summary>
        /// Cached on first read. It is true only when the test has sound files and at least one
        /// trial has sounds; null lists count as empty.
        /// </summary>
        private bool? useSound;
		public bool UseSound
		{
			get
			{
				if (!useSound.HasValue)
					useSound = Sounds != null && Sounds.Count > 0 && Trials != null && Trials.Any(x => x.Sounds != null && x.Sounds.Count > 0);
				return useSound.Value;
			}
		}

        /// <summary>
        /// Also cached. It is true when texts exist both in the test and in some trial, or when
        /// images do.
        /// </summary>
        private bool? useVisual;
		public bool UseVisual
		{
			get
			{
                if (!useVisual.HasValue)
                {
                    useVisual = (Texts != null && Texts.Count > 0 && Trials != null && Trials.Any(x => x.Texts != null && x.Texts.Count > 0)) ||
                    (Images != null && Images.Count > 0 && Trials != null && Trials.Any(x => x.Images != null && x.Images.Count > 0));
                }
                return useVisual.Value;
			}
		}

		/// <summary>
		/// Opens the file read-only while letting others read it; I/O and deserialization
		/// exceptions reach the caller.
		/// </summary>
		public static Test Load(string fileName)
		{
			Test t = null;
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				t = (Test)XmlSerializerService.GetXmlSerializer<Test>().Deserialize(stream);
			}
			return t;
		}

		/// <summary>
		/// Same as Load, but reads from an XML string.
		/// </summary>
		public static Test Parse(string xml)
		{
			Test t = null;
			using (var r = new StringReader(xml))
				t = (Test)XmlSerializerService.GetXmlSerializer<Test>().Deserialize(r);
			return t;
		}

		/// <summary>
		/// Creates or overwrites the file. Any exception while opening or serializing is swallowed
		/// and reported only as false.
		/// </summary>
		public bool Save(string path)
		{
			var result = false;
			try
			{
				using (var s = new SafeFileStream(path, FileMode.Create, FileAccess.ReadWrite, true))
				{
					XmlSerializerService.GetXmlSerializer<Test>().Serialize(s.Stream, this);
				}
				result = true;
			}
			catch { }
			return result;
		}

		/// <summary>
		/// Flattens the test into the common-data description. Millisecond values are truncated to
		/// int, so 1.9 ms becomes 1. Each trial's texts are appended to its Images list after the
		/// images, and responses are copied field by field. Trials, Responses and every trial's
		/// Images, Sounds and Texts must be non-null, or the loops throw.
		/// </summary>
		public Ralvidor.CommonData.ERP.Test GetTestDescription(bool withVisualDelays = true)
		{
			var result = new Ralvidor.CommonData.ERP.Test() { Name = Name };
			foreach (var t in Trials)
			{
				Ralvidor.CommonData.ERP.Trial tr;
				var x = new Ralvidor.CommonData.ERP.Trial() { Exposition = (int)t.Exposition.TotalMilliseconds, ID = t.ID, Label = t.Label };
				tr = x;
				foreach (var s1 in t.Images)
				{
					tr.Images.Add(new Ralvidor.CommonData.ERP.Stimulus() { StartTime = (int)s1.StartTime.TotalMilliseconds, Exposition = (int)s1.Exposition.TotalMilliseconds, ID = s1.ID });
				}
				foreach (var s1 in t.Sounds)
				{
					tr.Sounds.Add(new Ralvidor.CommonData.ERP.Stimulus() { StartTime = (int)s1.StartTime.TotalMilliseconds, Exposition = (int)s1.Exposition.TotalMilliseconds, ID = s1.ID });
				}

				foreach (var s1 in t.Texts)
				{
					tr.Images.Add(new Ralvidor.CommonData.ERP.Stimulus() { StartTime = (int)s1.StartTime.TotalMilliseconds, Exposition = (int)s1.Exposition.TotalMilliseconds, ID = s1.ID });
				}
				result.Trials.Add(tr);
			}
			foreach (var r in Responses)
			{
				result.Responses.Add(new Ralvidor.CommonData.ERP.Response()
					{
						Name = r.Name,
						AfterStimulus = r.AfterStimulus,
						MinDuration = r.MinDuration,
						MaxDuration = r.MaxDuration,
						Key1 = r.Key1,
						Type1 = r.Type1,
						Key2 = r.Key2,
						Type2 = r.Type2,
						Label = r.Label
					});
			}

			// Delays are computed whenever ConsoleLog.Inited is true, even if withVisualDelays is
			// false; otherwise AudioDelays and VisualDelays are left untouched.
			if (withVisualDelays || ConsoleLog.Inited)
			{
				List<Ralvidor.CommonData.ERP.Data.DelayTuple> v, a;
				ErpService.GetDelays(this, out v, out a);
				result.AudioDelays = a;
				result.VisualDelays = v;
			}
			result.TestType = TestType;
			return result;
		}

		/// <summary>
		/// Runs four checks and returns true only if none fails; each flag is true if any trial
		/// fails that check. Zero-length stimuli are exempt from the minimum-length checks, and
		/// spacing is checked separately for images, sounds and texts.
		/// </summary>
		public bool IsDurationsValid(out bool audioStimulLengthError, out bool visualStimulLengthError, out bool duratonBetweenStimulsError, out bool durationBetweenLastAndEndError,
			int minAudioStimulLength = 50, int minVisualStimulLength = 100, int minDuratonBetweenStimuls = 100, int minDurationBetweenLastAndEnd = 200)
		{
			visualStimulLengthError = Trials.Any(x => x.Images.Concat(x.Texts).Any(y => ((y.ExpositionInMilliseconds < minVisualStimulLength) && (y.ExpositionInMilliseconds != 0))));
			audioStimulLengthError = Trials.Any(x => x.Sounds.Any(y => ((y.ExpositionInMilliseconds < minAudioStimulLength) && (y.ExpositionInMilliseconds != 0))));
			duratonBetweenStimulsError = false;
			durationBetweenLastAndEndError = false;
			foreach (var tr in Trials)
			{
				// The length member holds the end time, start plus exposition. After sorting by
				// start, each gap runs from the previous end to the next start, so overlaps give
				// negative gaps. Example: an image from 0 to 200 ms followed by one at 250 ms
				// leaves 50 < 100, an error.
				var v = tr.Images.OrderBy(x => x.StartTimeInMilliseconds).Select(x => new { start = x.StartTimeInMilliseconds, length = x.StartTimeInMilliseconds + x.ExpositionInMilliseconds }).ToArray();
				for (int i = 1; i < v.Length; i++)
				{
					if (v[i].start - v[i - 1].length < minDuratonBetweenStimuls)
					{
						duratonBetweenStimulsError = true;
					}
				}
				var a = tr.Sounds.OrderBy(x => x.StartTimeInMilliseconds).Select(x => new { start = x.StartTimeInMilliseconds, length = x.StartTimeInMilliseconds + x.ExpositionInMilliseconds }).ToArray();
				for (int i = 1; i < a.Length; i++)
				{
					if (a[i].start - a[i - 1].length < minDuratonBetweenStimuls)
					{
						duratonBetweenStimulsError = true;
					}
				}
				var t = tr.Texts.OrderBy(x => x.StartTimeInMilliseconds).Select(x => new { start = x.StartTimeInMilliseconds, length = x.StartTimeInMilliseconds + x.ExpositionInMilliseconds }).ToArray();
				for (int i = 1; i < t.Length; i++)
				{
					if (t[i].start - t[i - 1].length < minDuratonBetweenStimuls)
					{
						duratonBetweenStimulsError = true;
					}
				}
				// The latest end among all three kinds must leave minDurationBetweenLastAndEnd
				// before the trial ends. A 1000 ms trial whose last stimulus ends at 850 ms leaves
				// 150 < 200 and fails. Trials with no stimuli skip this check.
				var s = v.Concat(a).Concat(t);
				if (s.Any())
				{
					if (tr.ExpositionInMilliseconds - s.Max(x => x.length) < minDurationBetweenLastAndEnd)
					{
						durationBetweenLastAndEndError = true;
					}
				}
			}
			return !audioStimulLengthError && !visualStimulLengthError && !duratonBetweenStimulsError && !durationBetweenLastAndEndError;
		}
    }
}
