/*
 * Holds calibration data for a multichannel resource as a list of slices, each holding one entry
 * per UID, loaded from an XML ".calx" file, a whitespace-separated text file or a ROM byte buffer.
 * The text and ROM readers fill entries through GetCalEntry with MustExists set, so missing
 * entries are created in the active slice as lines or ROM indexes are processed. Both read from
 * Resource, so it must be assigned before reading. The XML reader carries the current Resource
 * over to the newly deserialized instance. Configure sorts the entries, links emitters to them and
 * builds per-channel filters, and ApplyDegradeFilter then runs those filters over the resource's
 * data buffer, so Configure must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using System.Windows.Forms;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// XmlSerializer writes only the public fields Parameters and slices; private fields and
    /// members marked XmlIgnore are never stored in the file.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CalibrationProfile))]
    public class CalibrationFile
    {
        [XmlElement]
        public Ralvidor.Calibration.CalibrationFileParameters Parameters =
            new Ralvidor.Calibration.CalibrationFileParameters();

        /// <summary>
        /// Each slice is written as a "Slice" element. The constructor and Clear always leave one
        /// empty slice, so index 0 is valid after either call.
        /// </summary>
        [XmlElement(ElementName="Slice")]
        public List<Ralvidor.Calibration.CalibrationSlice> slices = new List<Ralvidor.Calibration.CalibrationSlice>();

        /// <summary>
        /// Backing value for ActiveSliceIndex. The single-argument GetCalEntry reads this field
        /// directly, so it is not clamped again if slices shrink after the index was set.
        /// </summary>
        private int activeSliceIndex = 0;
        [XmlIgnore]
        public int ActiveSliceIndex
        {
            get
            {
                // Clamps to 0..Count-1: with 3 slices a stored 5 reads as 2. With an empty list
                // the second test yields -1.
                if (activeSliceIndex < 0) activeSliceIndex = 0;
                if (activeSliceIndex > slices.Count - 1) activeSliceIndex = slices.Count - 1;
                return activeSliceIndex;
            }
            set
            {
                activeSliceIndex = value;
                if (activeSliceIndex < 0) activeSliceIndex = 0;
                if (activeSliceIndex > slices.Count - 1) activeSliceIndex = slices.Count - 1;
            }
        }

        private Resource_MultiChannel resource_ = null;
        [XmlIgnore]
        public Resource_MultiChannel Resource
        {
            get { return (resource_); }
            set { resource_ = value; }
        }

        /// <summary>
        /// True only when a Resource is attached and both the stored version and the full serial
        /// number equal the resource's values.
        /// </summary>
        public bool IsMatch()
        {
            if (Resource == null) return (false);
            if ((Parameters.Version != Resource.Version) || (Parameters.FullSerialNumber != Resource.SerialNumber)) return (false);
            return (true);
        }

        /// <summary>
        /// Inclusive upper bound for the low-pass value and, in ReadCal, also for the version, gain
        /// and IT gain fields.
        /// </summary>
        [XmlIgnore]
        public const float BandCorrectionLowPassMax = 1000;
        [XmlIgnore]
        public const float TestSignalCorrectionGainMax = 100;
        /// <summary>
        /// Built by Configure with one filter group per external hardware channel.
        /// ApplyDegradeFilter uses it.
        /// </summary>
        [XmlIgnore]
        private Ralvidor.CommonData.Filtering.FilterManager CalFltMan = null;

        public CalibrationFile()
        {
            Clear();
        }

        /// <summary>
        /// Resets to one fresh empty slice, so the single-argument GetCalEntry can index slices[0]
        /// right away.
        /// </summary>
        public void Clear()
        {
            slices.Clear();
            Parameters.Clear();
            slices.Add(new Ralvidor.Calibration.CalibrationSlice());
        }

        public Ralvidor.Calibration.CalEntry GetCalEntry(Ralvidor.CommonData.UID? uid, bool MustExists = false)
        {
            return (GetCalEntry(uid, activeSliceIndex, MustExists));
        }
        /// <summary>
        /// Linear search of the given slice. On a miss with MustExists, a new entry is appended and
        /// returned. The uid must then be non-null, because casting a null nullable throws
        /// InvalidOperationException. Without MustExists, a miss returns null.
        /// </summary>
        public Ralvidor.Calibration.CalEntry GetCalEntry(Ralvidor.CommonData.UID? uid, int SliceIndex, bool MustExists = false)
        {
            foreach (Ralvidor.Calibration.CalEntry ce in slices[SliceIndex].entries)
            {
                if (ce.UID == uid) return (ce);
            }
            if (MustExists)
            {
                Ralvidor.Calibration.CalEntry ce = new Ralvidor.Calibration.CalEntry((Ralvidor.CommonData.UID)uid);
                slices[SliceIndex].entries.Add(ce);
                return (ce);
            }
            return (null);
        }

        /// <summary>
        /// Only the exact, case-sensitive extension ".calx" is read as XML. Every other name is
        /// parsed as a text CAL file.
        /// </summary>
        public static bool Read(ref CalibrationFile CalFile, string FileName)
        {
            if (Path.GetExtension(FileName) == ".calx") return (ReadXML(ref CalFile, FileName));
            return (ReadCal(ref CalFile, FileName));
        }

        /// <summary>
        /// Replaces the caller's instance through the ref parameter. Resource is XmlIgnore, so it
        /// is saved before deserializing and put back afterwards. File and XML exceptions are not
        /// caught here; the method returns true whenever it completes.
        /// </summary>
        private static bool ReadXML(ref CalibrationFile CalFile, string FileName)
        {
            CalFile.Clear();
            Resource_MultiChannel rc = CalFile.Resource;
            using (Stream s = File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlSerializer xs = new XmlSerializer(typeof(CalibrationFile));
                CalFile = (CalibrationFile)xs.Deserialize(s);
                // The slices read follow the empty one the constructor adds.
                if (CalFile.slices.Count > 1) CalFile.slices.RemoveAt(0);
                CalFile.Resource = rc;
                // Records that this data came from a file rather than from ROM.
                CalFile.Parameters.State = Ralvidor.Calibration.AcquiredState.LoadedFromFile;
            }
            return (true);
        }

        public static bool WriteXML(CalibrationFile calfile, string FileName)
        {
            // FileMode.Create truncates an existing file. Exceptions propagate, and the method
            // returns true otherwise.
            using (Stream s = File.Open(FileName, FileMode.Create))
            {
                XmlSerializer xs = new XmlSerializer(typeof(CalibrationFile));
                xs.Serialize(s, calfile);
            }

            return (true);
        }

        /// <summary>
        /// Bounds are inclusive. A parse failure and an out-of-range value both end in the catch
        /// block and return false with Value unchanged. For example, "1000.5" against a maximum of
        /// 1000 fails.
        /// </summary>
        private static bool ExtractFloatValue(string Str, ref float Value, NumberFormatInfo nfi, float ValueMin, float ValueMax)
        {
            try
            {
                float V = float.Parse(Str, nfi);
                if ((V < ValueMin) || (V > ValueMax)) throw new System.Exception();
                Value = V;
                return (true);
            }
            catch 
            { 
                return (false); 
            }
        }

        /// <summary>
        /// Each line needs at least 17 fields, and the first field names the input. The first
        /// invalid line sets Ret to 1 and stops reading, so the method returns false, but entries
        /// already stored remain. Any exception shows a message box and returns false.
        /// </summary>
        private static bool ReadCal(ref CalibrationFile CalFile, string FileName)
        {
            // A fixed en-US format with '.' as separator makes "1.5" parse the same way on any
            // machine culture.
            NumberFormatInfo nfi = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            nfi.NumberDecimalSeparator = ".";
            
            int Ret = 0;
            try
            {
                using (StreamReader f = new StreamReader(FileName))
                {
                    string Str;
                    while ((Str = f.ReadLine()) != null)
                    {
                        List<string> SplittedString = new List<string>();
                        // Walks text elements so that any whitespace element ends a field, and
                        // runs of whitespace add no empty fields. For example, "ECG:  1.0\t2.0"
                        // gives "ECG:", "1.0" and "2.0".
                        TextElementEnumerator TEE = StringInfo.GetTextElementEnumerator(Str);
                        string S = "";
                        while (TEE.MoveNext())
                        {
                            string CurrentChar = TEE.GetTextElement();
                            if ((CurrentChar == " ") || (string.IsNullOrEmpty(CurrentChar.Trim())))
                            {
                                if (S != "")
                                {
                                    SplittedString.Add(S);
                                    S = "";
                                }
                            }
                            else S += CurrentChar;
                        }
                        if (S != "") SplittedString.Add(S);
                        // A short line, including a blank one, aborts the whole read instead of
                        // being skipped.
                        if (SplittedString.Count < 17)
                        {
                            Ret = 1;
                            break;
                        }

                        // Normalizes the name: "ecg:" becomes "ECG" before the lookup.
                        string InputName = SplittedString[0].Trim().ToUpper();
                        string C2 = InputName.TrimEnd(':');
                        Ralvidor.CommonData.UID uid = Ralvidor.CommonData.UIDDefaultsEx.GetUIDByName(C2, false);
                        if (uid == Ralvidor.CommonData.UID.U012_PARTIAL_TB_PREAMPLIFIER)
                            uid = Ralvidor.CommonData.UID.U253_INTERNAL_TEST_PREAMPLIFIER;
                        // Lines whose name resolves to U001, U002, U003 or U004 are ignored
                        // without error.
                        if (uid == Ralvidor.CommonData.UID.U001_UNKNOWN)
                            continue;
                        if (uid == Ralvidor.CommonData.UID.U002_PARTIAL_SG_PREAMPLIFIER)
                            continue;
                        if (uid == Ralvidor.CommonData.UID.U003_PARTIAL_TB_PREAMPLIFIER_MI_CHANNELS)
                            continue;
                        if (uid == Ralvidor.CommonData.UID.U004_PARTIAL_SG_PREAMPLIFIER_MI_CHANNELS)
                            continue;
                        // When the lookup returns 999, a fixed set of fallback names is tried
                        // instead.
                        if ((int)uid == 999)
                        {
                            if (C2 == "ECG") uid = Ralvidor.CommonData.UID.U064_ECG;
                            if (C2 == "CB") uid = Ralvidor.CommonData.UID.U151_CB1;
                            if (C2 == "C12") uid = Ralvidor.CommonData.UID.U151_CB1;
                        
                            // "BIO0" to "BIO7" map to U064_ECG plus the digit, so "BIO3" gives
                            // U064_ECG + 3 and "BIO0" matches the "ECG" case.
                            for (int i = 0; i < 8; i++) if (C2 == "BIO" + i.ToString()) { uid = Ralvidor.CommonData.UID.U064_ECG + i; break; }

                            // Bracketed names "R[1]" to "R[8]" select U100 to U107 in order, and
                            // "Rb[1]" to "Rb[8]" select U090 to U097 below.
                            if ((C2 == "FMd") || (C2 == "R[1]")) uid = Ralvidor.CommonData.UID.U100_PARTIAL_TB_PREAMPLIFIER;
                            if ((C2 == "OMd") || (C2 == "R[2]")) uid = Ralvidor.CommonData.UID.U101_PARTIAL_SG_PREAMPLIFIER;
                            if ((C2 == "FMs") || (C2 == "R[3]")) uid = Ralvidor.CommonData.UID.U102_PARTIAL_TB_PREAMPLIFIER_MI_CHANNELS;
                            if ((C2 == "OMs") || (C2 == "R[4]")) uid = Ralvidor.CommonData.UID.U103_PARTIAL_SG_PREAMPLIFIER_MI_CHANNELS;
                            if ((C2 == "ZMd") || (C2 == "R[5]")) uid = Ralvidor.CommonData.UID.U104_PARTIAL_TB_PREAMPLIFIER;
                            if ((C2 == "ZMs") || (C2 == "R[6]")) uid = Ralvidor.CommonData.UID.U105_PARTIAL_SG_PREAMPLIFIER;
                            if ((C2 == "QMd") || (C2 == "R[7]")) uid = Ralvidor.CommonData.UID.U106_PARTIAL_TB_PREAMPLIFIER_MI_CHANNELS;
                            if ((C2 == "QMs") || (C2 == "R[8]")) uid = Ralvidor.CommonData.UID.U107_PARTIAL_SG_PREAMPLIFIER_MI_CHANNELS;

                            if ((C2 == "FMdRb") || (C2 == "Rb[1]")) uid = Ralvidor.CommonData.UID.U090_PARTIAL_REF_TB_PREAMPLIFIER;
                            if ((C2 == "OMdRb") || (C2 == "Rb[2]")) uid = Ralvidor.CommonData.UID.U091_PARTIAL_REF_SG_PREAMPLIFIER;
                            if ((C2 == "FMsRb") || (C2 == "Rb[3]")) uid = Ralvidor.CommonData.UID.U092_PARTIAL_REF_TB_PREAMPLIFIER_MI_CHANNELS;
                            if ((C2 == "OMsRb") || (C2 == "Rb[4]")) uid = Ralvidor.CommonData.UID.U093_PARTIAL_REF_SG_PREAMPLIFIER_MI_CHANNELS;
                            if ((C2 == "ZMdRb") || (C2 == "Rb[5]")) uid = Ralvidor.CommonData.UID.U094_PARTIAL_REF_TB_PREAMPLIFIER;
                            if ((C2 == "ZMsRb") || (C2 == "Rb[6]")) uid = Ralvidor.CommonData.UID.U095_PARTIAL_REF_SG_PREAMPLIFIER;
                            if ((C2 == "QMdRb") || (C2 == "Rb[7]")) uid = Ralvidor.CommonData.UID.U096_PARTIAL_REF_TB_PREAMPLIFIER_MI_CHANNELS;
                            if ((C2 == "QMsRb") || (C2 == "Rb[8]")) uid = Ralvidor.CommonData.UID.U097_PARTIAL_REF_SG_PREAMPLIFIER_MI_CHANNELS;
                        }
                        // Names that are still unresolved are skipped rather than treated as
                        // errors.
                        if ((int)uid == 999)
                        {
                            continue;
                        }
                        // Fields 3 and 4 hold the low-pass value (0 to 1000) and the test gain
                        // correction (0 to 100). The line then also falls through to create an
                        // ordinary entry for this UID.
                        if ((int)uid == (int)Ralvidor.CommonData.UID.U128_PARAMETERS)
                        {
                            if (!ExtractFloatValue(SplittedString[3], ref CalFile.Parameters.BandCorrectionLowPass, nfi, 0f, BandCorrectionLowPassMax))
                            {
                                Ret = 1;
                                break;
                            }
                            if (!ExtractFloatValue(SplittedString[4], ref CalFile.Parameters.TestGainCorrection, nfi, 0f, TestSignalCorrectionGainMax))
                            {
                                Ret = 1;
                                break;
                            }
                        }
                        
                        // Field 15 is the serial number and field 16 the version. If the version
                        // parses as 0 and the line has at least 19 fields, fields 17 and 18 are
                        // used instead. For example, "A", "0", "B", "3" gives version 3 and serial
                        // "B".
                        if ((int)uid == (int)Ralvidor.CommonData.UID.U253_INTERNAL_TEST_PREAMPLIFIER)
                        {
                            string _FSN = SplittedString[15];
                            
                            float V = 0;
                            if (!ExtractFloatValue(SplittedString[16], ref V, nfi, 0f, BandCorrectionLowPassMax))
                            {
                                Ret = 1;
                                break;
                            }
                            if (V == 0)
                            {
                                if (SplittedString.Count > 18)
                                {
                                    _FSN = SplittedString[17];
                                    if (!ExtractFloatValue(SplittedString[18], ref V, nfi, 0f, BandCorrectionLowPassMax))
                                    {
                                        Ret = 1;
                                        break;
                                    }
                                }
                            }
                            // The cast truncates, so 2.7 is stored as version 2.
                            CalFile.Parameters.Version = (int)V;
                            // A serial of "1.000" is treated as empty before the resource
                            // validates it. Resource must be set here.
                            if (_FSN == "1.000") _FSN = "";
                            CalFile.Parameters.FullSerialNumber = CalFile.Resource.ValidateFullSerialNumber(_FSN);
                        }
                        
                        Ralvidor.Calibration.CalEntry CE = CalFile.GetCalEntry(uid, true);
                        if (CE != null)
                        {
                            // Field 1 is the gain, allowed from -1000 to 1000, and zero is
                            // rejected.
                            if (!ExtractFloatValue(SplittedString[1], ref CE.Gain, nfi, -1000, BandCorrectionLowPassMax))
                            {
                                Ret = 1;
                                break;
                            }
                            if (CE.Gain == 0)
                            {
                                Ret = 1;
                                break;
                            }
                            // Field 2 is the IT gain, with the same range and the same rejection
                            // of zero.
                            if (!ExtractFloatValue(SplittedString[2], ref CE.ITGain, nfi, -1000, BandCorrectionLowPassMax))
                            {
                                Ret = 1;
                                break;
                            }
                            if (CE.ITGain == 0)
                            {
                                Ret = 1;
                                break;
                            }

                            // When a line has field 19 (20 fields or more), it overrides the ITGain
                            // taken from field 2.
                            if (SplittedString.Count > 19)
                            {
                                if (!ExtractFloatValue(SplittedString[19], ref CE.ITGain, nfi, -1000, BandCorrectionLowPassMax))
                                {
                                    Ret = 1;
                                    break;
                                }
                                if (CE.ITGain == 0)
                                {
                                    Ret = 1;
                                    break;
                                }
                            }
                            // Field 9 is the offset, allowed from -1000000 to 1000000.
                            if (!ExtractFloatValue(SplittedString[9], ref CE.Offset, nfi, -1000000, 1000000))
                            {
                                Ret = 1;
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Reports the failure in a Windows Forms message box, then returns false.
                MessageBox.Show("The CAL file could not be read: " + e.Message);
                return (false);
            }
            return (Ret==0);
        }

        private static bool WriteCal(CalibrationFile CalFile, string FileName)
        {
            return (false);
        }

        /// <summary>
        /// Returns 0 on success, 1 for a null buffer and 2 for a checksum mismatch. The layout,
        /// read little-endian, is: int16, float test gain correction, 33 skipped bytes, then 33
        /// float gains, 33 float offsets, 33 float IT gains, 33 int16 IT offsets, then int16, float
        /// low-pass, 4 skipped bytes and a checksum byte. That totals 512 bytes. A shorter buffer
        /// throws EndOfStreamException from BinaryReader.
        /// </summary>
        public static int Read(ref CalibrationFile calfile, byte[] buffer)
        {
            // Clears first, so even a null buffer leaves a reset file.
            calfile.Clear();

            if (buffer == null) return (1);
            using (MemoryStream MS = new MemoryStream(buffer))
            {
                BinaryReader BR = new BinaryReader(MS);
                BR.ReadInt16();
                calfile.Parameters.TestGainCorrection = BR.ReadSingle();
                BR.ReadBytes(33);
                float[] GAINS = new float[33];
                for (int j = 0; j < 33; j++)
                {
                    GAINS[j] = BR.ReadSingle();
                }
                float[] Offsets = new float[33];
                for (int j = 0; j < 33; j++)
                {
                    Offsets[j] = BR.ReadSingle();
                }
                float[] ITGains = new float[33];
                for (int j = 0; j < 33; j++)
                {
                    ITGains[j] = BR.ReadSingle();
                }
                float[] ITOffsets = new float[33];
                for (int j = 0; j < 33; j++)
                {
                    ITOffsets[j] = (float)BR.ReadInt16();
                }
                BR.ReadInt16();
                calfile.Parameters.BandCorrectionLowPass = BR.ReadSingle();
                BR.ReadByte();
                BR.ReadByte();
                BR.ReadByte();
                BR.ReadByte();
                byte SumCheck = BR.ReadByte();
                byte SumCheckCalc = 0;
                // Adds every byte except the last, and byte arithmetic wraps modulo 256: 200 + 100
                // gives 44. The result matches the stored checksum only when that byte is the
                // buffer's last.
                for (int j = 0; j < buffer.Length - 1; j++)
                {
                    SumCheckCalc += buffer[j];
                }
                // The two Parameters values are already stored before this check. On a mismatch
                // they keep the parsed values, but no entries are made and State is left
                // unchanged.
                if (SumCheckCalc == SumCheck)
                {
                    for (int ByteIndex = 0; ByteIndex < 33; ByteIndex++)
                    {
                        // For each of the 33 ROM indexes the resource gives a data UID and an
                        // impedance UID, and either may be null.
                        Ralvidor.CommonData.UID? uidData = calfile.Resource.GetROMUID(ByteIndex, InputMode.Data);
                        Ralvidor.CommonData.UID? uidImpedance = calfile.Resource.GetROMUID(ByteIndex, InputMode.Impedance);

                        Ralvidor.Calibration.CalEntry CE_Data = null;
                        Ralvidor.Calibration.CalEntry CE_Impedance = null;
                        if (uidData != null)
                        {
                            CE_Data = calfile.GetCalEntry(uidData, true);
                            // The ROM holds the reciprocal of the gain: 0.5 becomes 2.0, while 0
                            // stays 0.
                            if (GAINS[ByteIndex] != 0) CE_Data.Gain = 1 / GAINS[ByteIndex]; else CE_Data.Gain = 0;
                            CE_Data.Offset = Offsets[ByteIndex];
                        }
                        if (uidImpedance != null)
                        {
                            // Ohm-meter values are stored in the shared U253 entry.
                            if (uidImpedance == Ralvidor.CommonData.UID.U007_PARTIAL_OHM_METER) uidImpedance = Ralvidor.CommonData.UID.U253_INTERNAL_TEST_PREAMPLIFIER;
                            CE_Impedance = calfile.GetCalEntry(uidImpedance, true);
                            if (ITGains[ByteIndex] != 0) CE_Impedance.ITGain = ITGains[ByteIndex]; else CE_Impedance.ITGain = 0;
                            CE_Impedance.ITOffset = ITOffsets[ByteIndex];
                        }
                    }
                }
                else
                {
                    return (2);
                }
                calfile.Parameters.State = Ralvidor.Calibration.AcquiredState.ReadFromROM;
            }

            return (0);
        }

        /// <summary>
        /// Points each emitter at its entry in the active slice, or at null if there is none,
        /// because MustExists is false. Emitters with UID 250 or 251, or with no hardware index,
        /// are left alone. The two test-signal UIDs share the U253 entry.
        /// </summary>
        public void LinkEmitters()
        {
            foreach (Ralvidor.CommonData.EmitterDescription ed in Resource.EmitterList)
            {
                if (((int)ed.UID == 250) || ((int)ed.UID == 251)) continue;

                int Idx = ed.HardwareIndex;
                if (Idx == -1) continue;

                Ralvidor.CommonData.UID uid = ed.UID;
                if ((uid == Ralvidor.CommonData.UID.U008_GEN1_INTERNAL_TEST_SIGNAL) || (uid == Ralvidor.CommonData.UID.U009_PHANTOM_TEST_SIGNAL)) uid = Ralvidor.CommonData.UID.U253_INTERNAL_TEST_PREAMPLIFIER;
                ed.CalEntryLink = GetCalEntry(uid);

            }
        }

        /// <summary>
        /// Does nothing without a Resource. It sorts each slice's entries and ensures a U253 entry
        /// exists. It then links emitters as LinkEmitters does, and in Data mode builds low-cut and
        /// high-cut filters for each hardware channel.
        /// </summary>
        internal void Configure()
        {
            if (Resource == null) return;

            foreach (Ralvidor.Calibration.CalibrationSlice SL in slices)
            {
                SL.entries.Sort();

                // U253 is taken from the active slice and created there if missing, while
                // candidate IT gains come from the slice being iterated.
                Ralvidor.Calibration.CalEntry CE_Impedance = this.GetCalEntry(Ralvidor.CommonData.UID.U253_INTERNAL_TEST_PREAMPLIFIER, true);
                if ((CE_Impedance.ITGain == 1) || (CE_Impedance.ITGain == 0))
                {
                    // If the U253 IT gain is 0 or 1, the last entry with any other IT gain wins.
                    // For IT gains 1, 0.8 and 1.2, it ends as 1.2.
                    foreach (Ralvidor.Calibration.CalEntry CE in SL.entries)
                    {
                        if ((CE.ITGain != 1) && (CE.ITGain != 0))
                        {
                            CE_Impedance.ITGain = CE.ITGain;
                        }
                    }
                }
            }

            int ChannelCount = (int)Resource.InputHardwareChannelCountExternal;
            // With no external channels, no filter manager is built.
            if (ChannelCount <= 0) return;
            CalFltMan = new Ralvidor.CommonData.Filtering.FilterManager(ChannelCount, 0);
            CalFltMan.AllocateFilterGroups(ChannelCount);
            foreach (Ralvidor.CommonData.EmitterDescription ed in Resource.EmitterList)
            {
                if (((int)ed.UID == 250) || ((int)ed.UID == 251)) continue;

                int Idx = ed.HardwareIndex;
                if (Idx == -1) continue;

                Ralvidor.CommonData.UID uid = ed.UID;
                if ((uid == Ralvidor.CommonData.UID.U008_GEN1_INTERNAL_TEST_SIGNAL) || (uid == Ralvidor.CommonData.UID.U009_PHANTOM_TEST_SIGNAL)) uid = Ralvidor.CommonData.UID.U253_INTERNAL_TEST_PREAMPLIFIER;
                ed.CalEntryLink = GetCalEntry(uid);

                if (Resource.Mode == InputMode.Data)
                {
                    double d_hp = Resource.Interface_GetDegradeLowHardwareFilter(ed.UID);
                    double d_lp = Resource.Interface_GetDegradeHighHardwareFilter(ed.UID);
                    
                    // Spirometer flow channels use fixed values: 12 for the low-cut source and 0.5
                    // for the high-cut source.
                    if (ed.UID == Ralvidor.CommonData.UID.U130_SPIROMETER_FLOW || ed.UID == Ralvidor.CommonData.UID.U134_SPIROMETER_FLOW_2)
                    {
                        d_lp = 0.5;
                        d_hp = 12;
                    }

                    double Lowcut = Parameters.BandCorrectionLowPass;
                    // A band correction below 5 disables it. The degrade value then replaces it
                    // when it is nonzero and lower, or whenever the band value is 0. Band 10 with
                    // d_hp 2 gives 2. Band 3 gives 0 and then d_hp, which may be 0, in which case
                    // no low filter is made. Band 10 with d_hp 0 keeps 10.
                    if (Lowcut < 5.0) Lowcut = 0;
                    if ((d_hp != 0) && (d_hp  < Lowcut) || (Lowcut == 0)) 
                        Lowcut = d_hp ;
                    if (Lowcut != 0)
                        CalFltMan.filterGroup[Idx].LowFilter = Ralvidor.CommonData.Filtering.FilterManager.ComputeLow((double)Resource.PracticalSamplingFrequency, Lowcut, 1);

                    double Highcut = d_lp;
                    // A high filter is created only when the degrade high value is nonzero.
                    if (Highcut != 0)
                        CalFltMan.filterGroup[Idx].HighFilter = Ralvidor.CommonData.Filtering.FilterManager.ComputeHigh((double)Resource.PracticalSamplingFrequency, Highcut);
                }
            }
        }


        /// <summary>
        /// In Data mode, runs CalFltMan over each emitter's hardware channel, from tick 0 to
        /// TicksReceived of the resource's output buffer. Unlike Configure, it does not exclude
        /// UIDs 250 and 251.
        /// </summary>
        internal void ApplyDegradeFilter()
        {
            if (Resource == null) return;
            int ChannelCount = (int)Resource.InputHardwareChannelCountExternal;
          
            foreach (Ralvidor.CommonData.EmitterDescription ed in Resource.EmitterList)
            {
                int Idx = ed.HardwareIndex;
                if (Idx == -1) continue;

                if (Resource.Mode == InputMode.Data) CalFltMan.ProcessDataChannel(Resource.DataBuffer.DataOut, Idx, Idx, 0, Resource.DataBuffer.TicksReceived);
                
            }
        }


    }
}
