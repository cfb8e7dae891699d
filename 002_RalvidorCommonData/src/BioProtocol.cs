/*
 * Keeps a serializable list of protocol tests and reaches into them by test index. Every accessor
 * goes through GetTest. With CreateIfAbsent false it only reads and returns null when the list or
 * the index is missing; with true it may create the list and append a fresh validated test. The
 * appointment, formula, smooth-factor and tracking-mode accessors pass the same flag down to the
 * test and channel-config lookups, while ValidateParameters, Compare and Clone work on the test
 * list as a whole.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    
    [Serializable]
    public class BioProtocol : LibraryItem
    {
        [XmlElement(ElementName = "Test")]
        public List<BioProtocolTest> TestList;

        /// <summary>
        /// Creates the list lazily, and only when asked. An out-of-range Index never makes the list
        /// grow to fit: with CreateIfAbsent one new test is appended at the end. So Index 5 on a
        /// two-test list returns a new test that now sits at index 2, and a negative Index behaves
        /// the same way.
        /// </summary>
        public BioProtocolTest GetTest(int Index, bool CreateIfAbsent)
        {
            if (TestList == null)
            {
                if (CreateIfAbsent)
                    TestList = new List<BioProtocolTest>();
                else
                    return null;
            }
            if (Index >= 0 && Index < TestList.Count)
            {
                return TestList[Index];
            }
            else
            {
                BioProtocolTest test = null;
                if (CreateIfAbsent)
                {
                    test = new BioProtocolTest();
                    test.Validate();
                    TestList.Add(test);
                    return test;
                }
                else
                    return null;
            }
        }
        
        public BioProtocol()
        {
        }

        /// <summary>
        /// An ID of -1 takes whatever channel config the test offers instead of a specific one.
        /// Each lookup step gets CreateIfAbsent, so with true a missing test, channel config or
        /// appointment of Mode may be created along the way; with false any missing step gives
        /// null.
        /// </summary>
        public ChannelAppointment GetChannelAppointment(int TestIndex, int ID, ChannelAppointmentMode Mode, bool CreateIfAbsent)
        {
            BioProtocolTest test = GetTest(TestIndex, CreateIfAbsent);
            if (test != null)
            {
                BioTestChannelConfig ch = null;
                if(ID == -1)
                    ch = test.GetAnyChannelConfig(CreateIfAbsent);
                else
                    ch = test.GetChannelConfig(ID, CreateIfAbsent);
                if (ch != null)
                {
                    ChannelAppointment apnt = ch.GetChannelAppointment(Mode, CreateIfAbsent);
                    return apnt;
                }
            }
            return null;
        }

        public void RemoveOtherAppointments(ChannelAppointmentMode appointmentMode)
        { 
            if(TestList == null)
                return;

            foreach (var test in TestList)
            {
                if(test.ChannelConfigList == null) 
                    continue;
                foreach (var ch in test.ChannelConfigList)
                {
                    if (ch.chapList == null)
                        continue;
                    // Keeps only appointments whose Mode equals appointmentMode; a channel with
                    // none left keeps an empty list, and tests or channels with null lists are
                    // skipped.
                    ch.chapList.RemoveAll(x=> x.Mode != appointmentMode);
                }
            }
        }

        /// <summary>
        /// The first appointment of any channel of the test, or null; nothing is created.
        /// </summary>
        public ChannelAppointment GetChannelAppointment(int TestIndex)
        {
            // The literal 0 binds to the int AppointmentIndex overload rather than the
            // ChannelAppointmentMode one, because int is the exact match.
            return GetChannelAppointment(TestIndex, -1, 0, false);
        }

        /// <summary>
        /// Same lookup as the mode-based overload, but the appointment is picked by position, and
        /// CreateIfAbsent reaches only the test and the channel config, never the appointment.
        /// </summary>
        public ChannelAppointment GetChannelAppointment(int TestIndex, int ID, int AppointmentIndex, bool CreateIfAbsent)
        {
            BioProtocolTest test = GetTest(TestIndex, CreateIfAbsent);
            if (test != null)
            {
                BioTestChannelConfig ch = null;
                if (ID == -1)
                    ch = test.GetAnyChannelConfig(CreateIfAbsent);
                else
                    ch = test.GetChannelConfig(ID, CreateIfAbsent);
                if (ch != null)
                {
                    return ch.GetChannelAppointment(AppointmentIndex);
                }
            }
            return null;
        }

        public BioTestFormula GetFormula(int TestIndex, bool CreateIfAbsent)
        {
            BioTestFormula formula = null;
            BioProtocolTest test = GetTest(TestIndex, CreateIfAbsent);
            if (test != null)
            {
                if (test.Formula != null)
                {
                    // OK
                }
                else
                {
                    if (CreateIfAbsent)
                        test.Formula = new BioTestFormula();
                }
                formula = test.Formula;
            }
            return formula;
        }

        /// <summary>
        /// Returns 0 when the test is missing and not created, so this cannot be told apart from a
        /// stored zero.
        /// </summary>
        public int GetSmoothFactor(int TestIndex, bool CreateIfAbsent)
        {
            BioProtocolTest test = GetTest(TestIndex, CreateIfAbsent);
            if (test != null)
            {
                return test.SmoothFactor;
            }
            return 0;
        }

        /// <summary>
        /// With CreateIfAbsent false and no such test, the value is silently dropped.
        /// </summary>
        public void SetSmoothFactor(int TestIndex, bool CreateIfAbsent, int Factor)
        {
            BioProtocolTest test = GetTest(TestIndex, CreateIfAbsent);
            if (test != null)
            {
                test.SmoothFactor = Factor;
            }
        }

        public BioTrackingMode GetTrackingMode(int TestIndex, bool CreateIfAbsent)
        {
            BioProtocolTest test = GetTest(TestIndex, CreateIfAbsent);
            if (test != null)
            {
                return test.TrackingMode;
            }
            // Default used when there is no test to read.
            return BioTrackingMode.AboveEdgeSuccess;
        }

        public void SetTrackingMode(int TestIndex, bool CreateIfAbsent, BioTrackingMode Mode)
        {
            BioProtocolTest test = GetTest(TestIndex, CreateIfAbsent);
            if (test != null)
            {
                test.TrackingMode = Mode;
            }
        }

        #region Service

        /// <summary>
        /// Guarantees a non-null TestList, then validates each test.
        /// </summary>
        public override void ValidateParameters()
        {
            base.ValidateParameters();
            if (TestList == null)
                TestList = new List<BioProtocolTest>();
            foreach (var t in TestList)
            {
                t.Validate();
            }
        }
        
        public bool IsValid()
        {
            return true;
        }
        
        /// <summary>
        /// p must not be null. Two null lists count as equal; otherwise the counts must match and
        /// tests are compared pairwise in order, so the same tests in another order are unequal.
        /// </summary>
        public bool Compare(BioProtocol p, ItemCompareRules rules)
        {
            CompareListDimentionsResult dimsms = CommonProc.CompareListDimentions(TestList, p.TestList);
            if (dimsms == CompareListDimentionsResult.OneNull || dimsms == CompareListDimentionsResult.CountMismatch)
                return false;
            if (dimsms == CompareListDimentionsResult.BothNull)
                return true;
            for (int i = 0; i < TestList.Count; i++)
            {
                if (TestList[i].Compare(p.TestList[i], rules) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each test is cloned into a new list, so editing the copy's tests leaves this protocol's
        /// unchanged; a null list stays null.
        /// </summary>
        public override object Clone()
        {
            BioProtocol obj = base.Clone() as BioProtocol;
            if (TestList != null)
            {
                obj.TestList = new List<BioProtocolTest>();
                foreach (var t in TestList)
                {
                    obj.TestList.Add(t.Clone() as BioProtocolTest);
                }
            }
            else
                obj.TestList = null;
            return obj;
        }

        #endregion
    }
}
