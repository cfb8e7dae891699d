/*
 * Tests trend slot layouts and their kind parameters, dashboard layouts, electrode and lead group
 * managers, amplitude-chase channel defaults and conclusion template operators. Slot builds a
 * ready slot for the scale tests in a fixed order. Parameters for the kind first get mandatory and
 * then default values; they are assigned to a new slot, and the value scale is then validated
 * against them. The dashboard tests add, swap, remove and copy slots by index and instance ID. The
 * group tests check which objects the managers share and which they copy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ralvidor.CommonData;
using Ralvidor.CommonData.Composite;
using Xunit;

namespace CommonData.Tests
{
	public class TrendTests
	{
		/// <summary>
		/// ValidateValueScaleAdjust is called only after Assign; the scale assertions below rely on
		/// a slot whose KindPars are set and whose scale has been checked against them.
		/// </summary>
		static TrendSlotLayout Slot(TrendBaseDataType type, ushort modification = 0)
		{
			var kind = new TrendKind(type, modification);
			var pars = new TrendKindParameters(kind);
			pars.SetMandatoryParameters();
			pars.SetDefaultParameters();
			var slot = new TrendSlotLayout(kind);
			slot.Assign(pars);
			slot.ValidateValueScaleAdjust();
			return slot;
		}

		[Fact]
		public void Trend_CatalogueDefaultsScaleAndDashboardSlot()
		{
			TrendSlotLayout slot = Slot(TrendBaseDataType.FFTEx);
			TrendKindParameters pars = slot.KindPars;
			// FFTEx defaults give one band set per bank, a common wideness of 100, a grey grid and
			// a value scale from 0 to 70.
			Assert.Equal(RequiredBandsMode.BandSetForBank, pars.BandsMode);
			Assert.Equal(100, pars.CommonWideness);
			Assert.Equal(Color.FromArgb(unchecked((int)0xFFBFBFBF)), pars.GridColor);
			double low = -1, high = -1;
			slot.GetDoubleScales(ref low, ref high);
			Assert.Equal(new[] { 0.0, 70 }, new[] { low, high });
			// A +1 step on scale 0 divides the single scale by 1.2, turning 70 into about 58.33.
			Assert.True(slot.ChangeScaleCore(0, 1));
			Assert.Equal(70 / 1.2, slot.GetSingleScale(), 9);
			Assert.Equal(MeasureUnits.V1, slot.GetValueUnits());

			var layout = new DashboardLayout();
			Assert.True(layout.AddTrendSlotLayout(slot, 0));
			var copy = new DashboardLayout();
			// Implant gives the new layout slot objects of its own, with the same kind and
			// instance ID but without KindPars.
			copy.Implant(layout);
			TrendSlotLayout copied = copy.GetTrendSlotLayout(slot.InstanceID);
			Assert.NotSame(slot, copied);
			Assert.True(copied.Kind.TheSameAs(slot.Kind));
			Assert.Null(copied.KindPars);
			// Searching the layout by kind returns the same copied slot.
			Assert.Same(copied, copy.GetTrendSlotLayout(new TrendKind(TrendBaseDataType.FFTEx, 0)));
		}

		[Fact]
		public void ChangeScaleCore_StepsClampsAndSnapsAtTheZeroEdge()
		{
			TrendSlotLayout slot = Slot(TrendBaseDataType.FFTEx);
			double low = 0, high = 0;
			// A -1 step on the low edge (index 1) moves it from 0 up to 1.2.
			Assert.True(slot.ChangeScaleCore(1, -1));
			slot.GetDoubleScales(ref low, ref high);
			Assert.Equal(1.2, low, 9);
			slot.ChangeScaleCore(1, 1);
			slot.ChangeScaleCore(1, 1);
			slot.GetDoubleScales(ref low, ref high);
			// Two +1 steps bring the low edge from 1.2 back to exactly 0.
			Assert.Equal(0, low);

			// Ten -1 steps from 70 reach the ceiling of 250; one more step changes nothing and
			// returns false.
			for (int i = 0; i < 10; i++)
				slot.ChangeScaleCore(0, -1);
			Assert.Equal(250, slot.GetSingleScale());
			Assert.False(slot.ChangeScaleCore(0, -1));
			// Index 2 is refused for this slot.
			Assert.False(slot.ChangeScaleCore(2, 1));
			// A step of 0 resets the single scale to the default of 70 and counts as a change.
			Assert.True(slot.ChangeScaleCore(0, 0));
			Assert.Equal(70, slot.GetSingleScale());
			// A low edge above the high edge is accepted and stored as 100 to 101.
			Assert.True(slot.SetDoubleScales(100, 50));
			slot.GetDoubleScales(ref low, ref high);
			Assert.Equal(new[] { 100.0, 101 }, new[] { low, high });

			// AEEG with modification 9 resets to 30 instead of 70.
			TrendSlotLayout aeeg = Slot(TrendBaseDataType.AEEG, 9);
			Assert.True(aeeg.ChangeScaleCore(0, 0));
			Assert.Equal(30, aeeg.GetSingleScale());
			// A slot that never received Assign cannot step its scale, and a default slot reports
			// unspecified units.
			Assert.False(new TrendSlotLayout(new TrendKind(TrendBaseDataType.FFTEx, 0)).ChangeScaleCore(0, 1));
			Assert.Equal(MeasureUnits.Unspecified, new TrendSlotLayout().GetValueUnits());
		}

		[Fact]
		public void TrendKindParameters_KindRulesValidationAndAcceptance()
		{
			var pars = new TrendKindParameters(new TrendKind(TrendBaseDataType.FFTEx, 0));
			pars.SetMandatoryParameters();
			// FFTEx accepts C3 but not BIO1, rejects the C3 and AV pair, and accepts only a
			// non-null band set of type Bands.
			Assert.True(pars.ChannelTypeSupported(UID.C3));
			Assert.False(pars.ChannelTypeSupported(UID.BIO1));
			Assert.False(pars.UIDCombinationValid(UID.C3, UID.AV));
			var bands = new BandSet { SetType = BandSetType.Bands };
			Assert.True(pars.Accepts(bands, false));
			Assert.False(pars.Accepts(null, false));
			bands.SetType = BandSetType.Expressions;
			Assert.False(pars.Accepts(bands, false));

			// Kind is replaced on the same object; each change is followed by
			// SetMandatoryParameters before the rules are checked.
			pars.Kind = new TrendKind(TrendBaseDataType.Expressions, 0);
			pars.SetMandatoryParameters();
			bands.SetType = BandSetType.Bands;
			bands.Entries.Add(BandSet.CreateDefaultExpressionBand());
			// For the Expressions kind, a Bands set holding an expression band is accepted.
			Assert.True(pars.Accepts(bands, false));

			pars.Kind = new TrendKind(TrendBaseDataType.Spikes, 0);
			pars.SetMandatoryParameters();
			Assert.Equal(RequiredBandsMode.None, pars.BandsMode);
			Assert.Equal((UTID)0, pars.ChannelTypeMask);
			// Spikes uses no bands: with the second argument true, a band set is refused and null
			// is accepted.
			Assert.False(pars.Accepts(bands, true));
			Assert.True(pars.Accepts(null, true));
			// Wideness and ratio convert both ways: a ratio of 500 is a wideness of 60, and back.
			Assert.Equal(60, pars.GetWidenessForRatio(500));
			Assert.Equal(500, pars.GetRatioForWideness(60));

			var hr = new TrendKindParameters(new TrendKind(TrendBaseDataType.HR, 0));
			hr.SetMandatoryParameters();
			// HR accepts both COMPLEX1 and CHR channels.
			Assert.True(hr.ChannelTypeSupported(UID.COMPLEX1));
			Assert.True(hr.ChannelTypeSupported(UID.CHR));

			// Validate moves values out of range: EdgeValue 7 becomes 20 and CommonWideness 1000
			// becomes 60. Validate also fills _DefaultForeColor.
			var imp = new TrendKindParameters(new TrendKind(TrendBaseDataType.Impedance, 0)) { EdgeValue = 7, CommonWideness = 1000 };
			imp.SetMandatoryParameters();
			imp.Validate();
			Assert.Equal(20, imp.EdgeValue);
			Assert.Equal(60, imp.CommonWideness);
			Assert.NotNull(imp._DefaultForeColor);
			// EdgeValue 10 is kept, while a wideness of 0 is again replaced by 60.
			imp.EdgeValue = 10;
			imp.CommonWideness = 0;
			imp.Validate();
			Assert.Equal(10, imp.EdgeValue);
			Assert.Equal(60, imp.CommonWideness);
			// One step down from a wideness of 60 gives 35.
			Assert.True(imp.ChangeCommonWideness(-1));
			Assert.Equal(35, imp.CommonWideness);
		}

		[Fact]
		public void DashboardLayout_PlacesSwapsAndLimitsSlots()
		{
			var layout = new DashboardLayout();
			var a = new TrendSlotLayout(new TrendKind(TrendBaseDataType.HR, 0));
			var b = new TrendSlotLayout(new TrendKind(TrendBaseDataType.Spikes, 0));
			var c = new TrendSlotLayout(new TrendKind(TrendBaseDataType.DC, 0));
			// An index of -1 appends, 0 inserts at the front and 7, past the end, appends, so the
			// order becomes b, a, c.
			layout.AddTrendSlotLayout(a, -1);
			layout.AddTrendSlotLayout(b, 0);
			layout.AddTrendSlotLayout(c, 7);
			Assert.Equal(new[] { b, a, c }, layout.TrendSlotList);
			// Each added slot gets its own instance ID.
			Assert.Equal(3, layout.TrendSlotList.Select(s => s.InstanceID).Distinct().Count());
			// A negative index is refused; swapping 0 and 2 moves c to the front.
			Assert.False(layout.SwapTrendSlotLayout(-1, 0));
			Assert.True(layout.SwapTrendSlotLayout(0, 2));
			Assert.Equal(0, layout.GetTrendSlotLayoutIndex(c.InstanceID));
			// RemoveAllTrendSlotLayouts keeps only the slot whose instance ID is passed.
			layout.RemoveAllTrendSlotLayouts(a.InstanceID);
			Assert.Equal(new[] { a }, layout.TrendSlotList);

			// Before Validate, height 500 with 50 returns 50. After Validate the same call returns
			// 88, and 5000 with 9000 is capped at 2000.
			Assert.Equal(50, layout.ValidateHeight(500, 50));
			layout.Validate();
			Assert.Equal(88, layout.ValidateHeight(500, 50));
			Assert.Equal(2000, layout.ValidateHeight(5000, 9000));
			Assert.NotNull(layout.TimeLinePar);
			// A nonzero corrected wideness of 150 is returned as it is; 0 falls back to 200.
			layout.CorrectedAdvancedModeWideness = 150;
			Assert.Equal(150, layout.GetCurrentAdvancedModeWideness());
			layout.CorrectedAdvancedModeWideness = 0;
			Assert.Equal(200, layout.GetCurrentAdvancedModeWideness());
		}

		[Fact]
		public void GroupManagers_CreateFindShareAndPoolGroups()
		{
			// The depository is a second manager, reached through GroupDepoLink.
			var electrodes = new ElectrodeGroupManager { GroupDepoLink = new ElectrodeGroupManager() };
			ElectrodeGroup draft = electrodes.CreateNew("occipital");
			Assert.True(GroupCommon.IsElectrodeRelated(draft.ID));
			// The glyph pattern is the low byte of the ID; ID 0x123 would give 0x23.
			Assert.Equal((byte)(draft.ID & 0xff), draft.GlyphPattern);
			// The draft is found by name only when the second argument is 1. AddNew of the same
			// draft returns null, and RemoveUnfinishedGroups drops it, leaving no groups.
			Assert.Same(draft, electrodes.GetExistingGroup("occipital", 1));
			Assert.Null(electrodes.GetExistingGroup("occipital", 0));
			Assert.Null(electrodes.AddNew(draft));
			Assert.True(electrodes.RemoveUnfinishedGroups());
			Assert.Empty(electrodes.Groups);

			var red = new ElectrodeGroup(0x120, "R", Color.Red);
			// AddNew stores a copy, so later changes to the letter or colour of red leave stored
			// unchanged.
			ElectrodeGroup stored = electrodes.AddNew(red);
			red.GlyphLetter = "X";
			Assert.Equal("R", stored.GlyphLetter);
			red.GlyphColor.Set(Color.Blue);
			Assert.Equal(Color.Red.ToArgb(), stored.GlyphColor.ToColor().ToArgb());
			// The copy constructor keeps the ID, the letter and the line colour.
			var copy = new ElectrodeGroup(stored);
			Assert.Equal(new object[] { 0x120, "R", stored.LineColor.ToUint() }, new object[] { copy.ID, copy.GlyphLetter, copy.LineColor.ToUint() });
			// An unknown ID 0x340 asked for with true yields a group named "?", but ID 0 yields
			// null.
			Assert.Equal("?", electrodes.GetExistingGroup(0x340, true, -1).BaseName);
			Assert.Null(electrodes.GetExistingGroup(0, true, -1));

			for (int i = 1; i <= 22; i++)
				electrodes.AddToDepository(new ElectrodeGroup(i << 4, "G", Color.Green) { BaseName = "g" + i });
			electrodes.AddToDepository(electrodes.GroupDepoLink.Groups.Last());
			List<ElectrodeGroup> pool = electrodes.GroupDepoLink.Groups;
			// The pool keeps 20 groups, newest first, so g1 and g2 fall out. Adding the last one,
			// g3, again moves it to the front instead of storing it twice.
			Assert.Equal(20, pool.Count);
			Assert.Equal(new[] { "g3", "g22", "g21" }, pool.Take(3).Select(g => g.BaseName).ToArray());
			Assert.DoesNotContain(pool, g => g.BaseName == "g2");
			// The same document group added twice is pooled once.
			var twice = new ElectrodeGroup(0x230, "B", Color.Blue) { BaseName = "twice" };
			electrodes.AddToDepository(twice);
			electrodes.AddToDepository(twice);
			Assert.Single(electrodes.GroupDepoLink.Groups, g => g.BaseName == "twice");

			var leads = new LeadGroupManager(true);
			LeadGroup master = leads.GetMasterGroup();
			master.Gain = GainCode.Gain100;
			master.HighCut.SetValues(35, 0, 2);
			// GetGroup copies the master's gain and high cut when the group is fetched, so a later
			// change to the master does not reach g5.
			LeadGroup g5 = leads.GetGroup(5);
			Assert.Equal(GainCode.Gain100, g5.Gain);
			Assert.Equal(35, g5.HighCut.Freq);
			master.HighCut.SetValues(70, 0, 2);
			Assert.Equal(35, g5.HighCut.Freq);
			// GetGroupID matches by settings, so a copy of g5 maps to 5. Incorporating a clone
			// returns false and leaves RefCount at 1.
			Assert.Equal(5, leads.GetGroupID(new LeadGroup(g5)));
			Assert.False(leads.IncorporateGroup((LeadGroup)g5.Clone()));
			Assert.Equal(1, g5.RefCount);
			var other = new LeadGroup { Inverted = true, ID = 9 };
			// A group with other settings is incorporated, but a lookup with ID 9 and default
			// settings finds no index.
			Assert.True(leads.IncorporateGroup(other));
			Assert.Equal(-1, leads.GetGroupIndex(new LeadGroup { ID = 9 }));
			// UpdateGroup stores the settings under ID 11, which GetGroup(11, false) reads back.
			leads.UpdateGroup(11, other);
			Assert.True(leads.GetGroup(11, false).Inverted);
			Assert.True(GroupCommon.IsIndividual(leads.GenerateIndividualID()));
		}

		[Fact]
		public void AmpChaseChannel_DefaultsKeepTheChannelLimitsOf200()
		{
			var channel = new Ralvidor.CommonData.Trends.AmpChaseChannelParameters(UID.C3, UID.UID_NONE);
			channel.SetDefaults();
			// The defaults hold exactly one track, whose upper and lower maxima are both 200.
			Assert.Equal(200, channel.TrackParList.Single().UpperMax);
			Assert.Equal(200, channel.TrackParList.Single().LowerMax);
		}

		[Fact]
		public void ConclusionTemplate_DecodesTextAndKeepsOneOptionSelected()
		{
			var op = new ConclusionTemplateOperator(OperatorCode.TEXT, "Alpha|Alpha rhythm\\nis regular") { SecondaryParameter = "Short|alt\\n" };
			// The parameter holds a display part before "|" and an insert part after it, with \n
			// as a newline escape that None drops and Raw keeps.
			Assert.Equal("Alpha", op.GetDecodedParameterText(StringDecodeMode.Display));
			Assert.Equal("Alpha rhythm" + Environment.NewLine + "is regular", op.GetDecodedParameterText(StringDecodeMode.Insert));
			Assert.Equal("Alpha rhythmis regular", op.GetDecodedParameterText(StringDecodeMode.None));
			Assert.Equal("alt" + Environment.NewLine, op.GetDecodedParameterText(StringDecodeMode.Insert, true));
			Assert.Equal("Alpha|Alpha rhythm\\nis regular", op.GetDecodedParameterText(StringDecodeMode.Raw));
			// An operator without a parameter decodes to an empty string.
			Assert.Equal("", new ConclusionTemplateOperator(OperatorCode.TEXT).GetDecodedParameterText(StringDecodeMode.Display));

			var parsed = new ConclusionTemplateOperator { CodeStr = "option" };
			// CodeStr accepts lower case. An unknown code becomes Invalid, and its text is kept in
			// ReservedOperatorCode.
			Assert.Equal(OperatorCode.OPTION, parsed.Code);
			parsed.CodeStr = "FUTURE";
			Assert.Equal(OperatorCode.Invalid, parsed.Code);
			Assert.Equal("FUTURE", parsed.ReservedOperatorCode);
			parsed.ActionOperatorLabel = "next";
			// Setting the label "next" sets the action code to GOTO.
			Assert.Equal("GOTO", parsed.ActionOperatorCode);

			var entry = new ConclusionTemplateEntry("rhythm");
			entry.Operators.Add(op);
			entry.Operators.Add(new ConclusionTemplateOperator(OperatorCode.OPTION, "a") { State = 0 });
			entry.Operators.Add(new ConclusionTemplateOperator(OperatorCode.OPTION, "b"));
			// UpdateOptionsList returns how many options are selected. The option created with
			// State 0 is listed with State 1, and the other with none.
			Assert.Equal(1, entry.UpdateOptionsList());
			Assert.Equal(new int?[] { 1, null }, entry.Options.Select(o => o.State).ToArray());
			entry.Options[1].State = 1;
			Assert.Equal(2, entry.UpdateOptionsList());
			Assert.Equal(2, entry.GetSelectCount());

			// Clone copies the operators, so changing the clone's option leaves the entry's option
			// at 1.
			var clone = (ConclusionTemplateEntry)entry.Clone();
			clone.Operators[1].State = 0;
			Assert.Equal(1, entry.Operators[1].State);
		}
	}
}
