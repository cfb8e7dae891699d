/*
 * Pins the display formatting helpers: value strings with a scaled unit prefix, gain code factors
 * and stepping through them, and age strings built from the gap between two dates. The constructor
 * builds the unit factor list before every test, ahead of any ShowValue call. DateDiff splits a
 * gap into years, months and days, and the age strings choose a postfix according to the count.
 */
using System;
using System.Globalization;
using System.Linq;
using Ralvidor.CommonData;
using Xunit;

namespace CommonData.Tests
{
	public class FormattingTests
	{
		/// <summary>
		/// The microvolt string, which ShowValue uses when no unit is passed.
		/// </summary>
		static readonly string uV = CommonStrings.Micro + CommonStrings.Volt;

		public FormattingTests()
		{
			UnitFactorConvert.ConstructUnitFactorList();
		}

		[Fact]
		public void Formatting_ValueUnitsGainAndAge()
		{
			Assert.Equal(string.Format("{0:F2} {1}", 12.5, uV), UnitFactorConvert.ShowValue(12.5));
			Assert.Equal(1.5, GainCodeExtentions.GainCodeToGainFactor(GainCode.Gain1_5));
			// The later date comes first here: five years and one month show as 5 with the LET
			// postfix.
			Assert.Equal("5 " + CommonStrings.AgePostfix_LET, new DateDiff(new DateTime(2020, 3, 1), new DateTime(2015, 2, 1)).ToAgeString());
		}

		[Fact]
		public void UnitFactorConvert_PicksPrefixWithinUnitLimits()
		{
			Func<double, string> F2 = v => v.ToString("F2");
			// Input is in microvolts: 1500 shows as 1.50 mV, -950 as -0.95 mV and 5e9 as 5.00 kV;
			// 1e-12 stays in µV and rounds to 0.00, and 2e20 is past every prefix and shows as
			// infinity.
			Assert.Equal(F2(1.5) + " " + CommonStrings.Milli + CommonStrings.Volt, UnitFactorConvert.ShowValue(1500));
			Assert.Equal(F2(-0.95) + " " + CommonStrings.Milli + CommonStrings.Volt, UnitFactorConvert.ShowValue(-950));
			Assert.Equal(F2(5) + " " + CommonStrings.Kilo + CommonStrings.Volt, UnitFactorConvert.ShowValue(5e9));
			Assert.Equal(F2(0) + " " + uV, UnitFactorConvert.ShowValue(1e-12));
			Assert.Equal(" ∞" + CommonStrings.Volt, UnitFactorConvert.ShowValue(2e20));
			Assert.Equal(F2(0.5) + " " + CommonStrings.Herz, UnitFactorConvert.ShowValue(0.5, MeasureUnits.hz));
			// Seconds use G4 rather than F2, and 0.25 shows as 0.25 ms while 1500 shows as 1.5 s,
			// so the input is in milliseconds.
			Assert.Equal(0.25.ToString("G4") + " " + CommonStrings.Milli + CommonStrings.Sec, UnitFactorConvert.ShowValue(0.25, MeasureUnits.seconds));
			Assert.Equal(1.5.ToString("G4") + " " + CommonStrings.Sec, UnitFactorConvert.ShowValue(1500, MeasureUnits.seconds));
			// Percent keeps one decimal, the Amper unit is shown as √µV, and ShowUnits false drops
			// the unit.
			Assert.Equal(12.345.ToString("F1") + " %", UnitFactorConvert.ShowValue(12.345, MeasureUnits.percent));
			Assert.Equal(F2(3) + " √" + uV, UnitFactorConvert.ShowValue(3, MeasureUnits.Amper));
			Assert.Equal(F2(3), UnitFactorConvert.ShowValue(3, ShowUnits: false));
			Assert.Equal(7, UnitFactorConvert.GetStandardUnitFactorIndex(2e6, MeasureUnits.ohms));
			// A prefix step of V² is a factor of a million: 2500 µV² stays in µV², and forced to
			// milli, 2.5e6 µV² is 2.5 mV².
			Assert.Equal(F2(2500) + " " + CommonStrings.Micro + CommonStrings.Volt_sqr, UnitFactorConvert.ShowValue(2500, MeasureUnits.Volts_squared));
			Assert.Equal(F2(2.5) + " " + CommonStrings.Milli + CommonStrings.Volt_sqr, UnitFactorConvert.ShowValue(2.5e6, MeasureUnits.Volts_squared, 6));

			// Table headers give the prefixed unit alone, and BPM has no header text, so it
			// returns null.
			Assert.Equal(CommonStrings.Milli + CommonStrings.Sec, UnitFactorConvert.FormatUnitsForTableHeAder(MeasureUnits.seconds));
			Assert.Equal("√" + uV, UnitFactorConvert.FormatUnitsForTableHeAder(MeasureUnits.Amper));
			Assert.Null(UnitFactorConvert.FormatUnitsForTableHeAder(MeasureUnits.BPM));
		}

		[Fact]
		public void GainCode_TableFollowsNamesAndShiftClamps()
		{
			// Each code's name after the four-letter Gain prefix, with _ read as the decimal
			// point, must equal its factor: Gain1_5 gives 1.5.
			foreach (GainCode code in Enum.GetValues(typeof(GainCode)))
				Assert.Equal(double.Parse(code.ToString().Substring(4).Replace('_', '.'), CultureInfo.InvariantCulture), GainCodeExtentions.GainCodeToGainFactor(code));
			// A value outside the named codes gives 100.
			Assert.Equal(100, GainCodeExtentions.GainCodeToGainFactor((GainCode)36));
			// Next moves toward smaller factors (Gain500 to Gain300). Shifting Gain2 by five ends
			// at Gain1, and Prev from Gain700000 stays there; both stop at an end of the table.
			Assert.Equal(GainCode.Gain1, GainCode.Gain2.Shift(5));
			Assert.Equal(GainCode.Gain700000, GainCode.Gain700000.Prev());
			Assert.Equal(GainCode.Gain300, GainCode.Gain500.Next());
			var list = GainCodeExtentions.GetValuesList(VerticalScaleInteractionMode.Sensitivity_Value_Per_cm);
			// The list holds every code once, and in this mode it starts with 700000, 7000 and 70,
			// so it is not in table order.
			Assert.Equal(Enum.GetValues(typeof(GainCode)).Cast<GainCode>().ToArray(), list.OrderBy(c => c).ToArray());
			Assert.Equal(new[] { GainCode.Gain700000, GainCode.Gain7000, GainCode.Gain70 }, list.Take(3).ToArray());
		}

		[Fact]
		public void DateDiff_SplitsSpansAndNamesAges()
		{
			var d = new DateDiff(new DateTime(2013, 2, 10), new DateTime(2010, 11, 15));
			// The gap splits into 2 years, 2 months and 25 days, with 818 days overall.
			Assert.Equal(new[] { 2, 2, 25 }, new[] { d.Years, d.Months, d.Days });
			Assert.Equal(818, d.TotalDays);

			// The five postfixes cover different counts: 21 takes the first, 22 the second, and 12
			// and 111 the third. Shorter ages come out in months (70 weeks as 16) or in weeks (59
			// weeks and 3 days as 59).
			Func<int, int, string> age = (y, days) => new DateDiff(new DateTime(2000, 1, 1), new DateTime(2000 + y, 1, 1).AddDays(days)).GetAgeString("GOD", "GODA", "LET", "M", "W");
			Assert.Equal("21 GOD", age(21, 0));
			Assert.Equal("22 GODA", age(22, 0));
			Assert.Equal("12 LET", age(12, 0));
			Assert.Equal("111 LET", age(111, 0));
			Assert.Equal("16 M", age(1, 7 * 70 - 365));
			Assert.Equal("59 W", age(0, 7 * 59 + 3));

			string W = CommonStrings.AgePostfix_Weeks, M = CommonStrings.AgePostfix_Mounths;
			var from = new DateTime(2020, 1, 10);
			Assert.Equal("2 " + W, new DateDiff(from, from.AddDays(17)).ToAgeString());
			// The optional format strings choose the units: 17 days default to 2 weeks, w.d|m adds
			// the 3 leftover days, and d|m gives 17 days.
			Assert.Equal("2 " + W + " 3 d.", new DateDiff(from, from.AddDays(17)).ToAgeString("", "w.d|m"));
			Assert.Equal("17 d.", new DateDiff(from, from.AddDays(17)).ToAgeString("d|m"));
			Assert.Equal("1 " + M + " 3 d.", new DateDiff(from, new DateTime(2020, 2, 13)).ToAgeString("", "m.D|m"));
			// Equal dates give an empty string. 17 months default to months, w|Y splits them into
			// 1 year and 5 months, and w|y with exactly two years gives 2 years.
			Assert.Equal("", new DateDiff(from, from).ToAgeString());
			Assert.Equal("17 " + M, new DateDiff(from, new DateTime(2021, 6, 10)).ToAgeString());
			Assert.Equal("1 " + CommonStrings.AgePostfix_GOD + " 5 " + M, new DateDiff(from, new DateTime(2021, 6, 10)).ToAgeString("w|Y"));
			Assert.Equal("2 " + CommonStrings.AgePostfix_GODA, new DateDiff(from, new DateTime(2022, 1, 10)).ToAgeString("w|y"));

			string[] postfix = { "GOD", "GODA", "LET", "M" };
			// The static overload takes four postfixes and appends months after years: 2 years 3
			// months, or months alone under a year.
			Assert.Equal("2 GODA 3 M", DateDiff.GetAgeString(new DateDiff(from, new DateTime(2022, 4, 10)), postfix));
			Assert.Equal("4 M", DateDiff.GetAgeString(new DateDiff(from, new DateTime(2020, 5, 20)), postfix));
			Assert.Equal("31 GOD", DateDiff.GetAgeString(new DateDiff(from, new DateTime(2051, 4, 10)), postfix));
		}
	}
}
