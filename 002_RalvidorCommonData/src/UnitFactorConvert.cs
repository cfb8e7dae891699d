/*
 * Picks an SI prefix for a measured value and formats the number with that prefix and a unit name.
 * ConstructUnitFactorList must run first, because every lookup indexes the static list it builds.
 * GetUnitFactor returns a list index shifted by the unit's base factor, and FormatValue shifts it
 * back to find the divisor and the prefix to print, so both must receive the same base factor;
 * GetStandardUnitFactorIndex and ShowValue pair them for each measure unit. Index 0 stands for
 * values below a zero threshold and index 11 for values too large; these print as 0 and ∞.
 */
using Ralvidor.Essentials;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralvidor.CommonData
{
    public static class UnitFactorConvert
    {
        /// <summary>
        /// Twelve entries, null until ConstructUnitFactorList fills it; callers index it by
        /// (int)UnitFactor, so each position must match its enum value, with Original at 5 as the
        /// shifting code in GetUnitFactor and FormatValue assumes.
        /// </summary>
        public static List<UnitFactorDescription> UnitFactorList;

        public static void ConstructUnitFactorList()
        {
            // Each SoftSplit sits at 90% of its Split, so in soft mode 950 base units already
            // reach the step whose Split is 1000.
            double SoftSplitFactor = 0.9;

            UnitFactorList = new List<UnitFactorDescription> {
                    new UnitFactorDescription(UnitFactor.Min, "-", 1e-15, SoftSplitFactor*1e-15, 1e-15),
                    new UnitFactorDescription(UnitFactor.Piko, CommonStrings.Piko, 1e-12, SoftSplitFactor*1e-12, 1e-12),
                    new UnitFactorDescription(UnitFactor.Nano, CommonStrings.Nano, 1e-9, SoftSplitFactor*1e-9, 1e-9),
                    new UnitFactorDescription(UnitFactor.Micro, CommonStrings.Micro, 1e-6, SoftSplitFactor*1e-6, 1e-6),
                    new UnitFactorDescription(UnitFactor.Milli, CommonStrings.Milli, 1e-3, SoftSplitFactor*1e-3, 1e-3),
                    new UnitFactorDescription(UnitFactor.Original, "", 1, SoftSplitFactor*1, 1),
                    new UnitFactorDescription(UnitFactor.Kilo, CommonStrings.Kilo, 1e+3, SoftSplitFactor*1e+3, 1e+3),
                    new UnitFactorDescription(UnitFactor.Mega, CommonStrings.Mega, 1e+6, SoftSplitFactor*1e+6, 1e+6),
                    new UnitFactorDescription(UnitFactor.Giga, CommonStrings.Giga, 1e+9, SoftSplitFactor*1e+9, 1e+9),
                    new UnitFactorDescription(UnitFactor.Tera, CommonStrings.Tera, 1e+12, SoftSplitFactor*1e+12, 1e+12),
                    new UnitFactorDescription(UnitFactor.Peta, CommonStrings.Peta, 1e+15, SoftSplitFactor*1e+15, 1e+15),
                    new UnitFactorDescription(UnitFactor.Max, "+", 1e+18, SoftSplitFactor*1e+18, 1e+18)
                };
        }

        /// <summary>
        /// One prefix step: Str is the prefix text, Split the smallest magnitude that selects this
        /// step, SoftSplit the lowered threshold used in soft mode, and Div the divisor applied
        /// before printing.
        /// </summary>
        public struct UnitFactorDescription
		{
            public UnitFactor Factor;
            public string Str;
            public double Split;
            public double SoftSplit;
            public double Div;

            public UnitFactorDescription(UnitFactor Factor, string Str, double Split, double SoftSplit, double Div)
		    {
                this.Factor = Factor;
                this.Str = Str;
                this.Split = Split;
                this.SoftSplit = SoftSplit;
                this.Div = Div;
		    }
		}

		/// <summary>
		/// Returns an index into UnitFactorList for a Value expressed in BaseUnitFactor units: 5
		/// for zero, 11 above 1e18, 0 below the Split of UnitFactorZero, and otherwise a step
		/// between the shifted bounds i1 and i2. The sign is dropped before any comparison.
		/// </summary>
		public static int GetUnitFactor(double Value, UnitFactor BaseUnitFactor = UnitFactor.Original,
                UnitFactor UnitFactorMin = UnitFactor.Piko, UnitFactor UnitFactorMax = UnitFactor.Peta, 
                UnitFactor UnitFactorZero = UnitFactor.Piko, bool SoftSplit = false)
        {
            const int CntShiftLim1 = 1;
            const int CntShiftLim2 = 11;
            if (Value == 0)
            {
                return 5;
            }
            if (Value < 0)
            {
                Value = -Value;
            }
            if (Value > UnitFactorList[CntShiftLim2].Split)
            {
                return CntShiftLim2;
            }
            const int iMax = CntShiftLim2 - 1;

            const int UnitFactorBase = 5;
            // Moves enum positions into the index space used for Value; with Micro at index 3,
            // dFactorBase is 2.
            int dFactorBase = UnitFactorBase - (int)(BaseUnitFactor);

            // The zero threshold is read at the unshifted UnitFactorZero position; for volts this
            // is Nano's Split, 1e-9.
            if (Value < UnitFactorList[(int)(UnitFactorZero)].Split)
            {
            	return 0;
            }

            double dshift2 = (double)UnitFactorMax;
            int i2 = (int)(dshift2) + dFactorBase;

            // The clamps to 10 and 1 mean the search can never return 0 or 11; only the special
            // cases above do.
            if (i2 > iMax)
            {
                i2 = iMax;
            }

            double dshift1 = (double)UnitFactorMin;
            int i1 = (int)dshift1 + dFactorBase;
            if (i1 < CntShiftLim1)
            {
                i1 = CntShiftLim1;
            }

            // The search runs down from i2-1 and takes the first step whose threshold Value
            // reaches; above the i2 threshold the result is i2, and below every threshold in
            // between it is i1. Volts example: 1500 µV with bounds 5..8 in soft mode fails 0.9e6
            // at index 7, passes 900 at index 6, and returns 6.
            int res = i1;
            if (Value <= UnitFactorList[i2].Split)
            {
                if (SoftSplit)
                {
                    for (int i = i2 - 1; i > i1; i--)
                    {
                        if (Value >= UnitFactorList[i].SoftSplit)
                        {
                            res = i;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = i2 - 1; i > i1; i--)
                    {
                        if (Value >= UnitFactorList[i].Split)
                        {
                            res = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                res = i2;
            }
            return res;
        }

		/// <summary>
		/// Maps a format mode to a composite format string for string.Format; unlisted modes print
		/// with the plain {0}.
		/// </summary>
		private static string GetNumericFormat(double Value, UnitFormatMode Mode)
		{
			string res = "{0}";
			switch (Mode)
			{
				case UnitFormatMode.FixedFloating1:
					res = "{0:F1}";
					break;
				case UnitFormatMode.FixedFloating2:
					res = "{0:F2}";
					break;
				case UnitFormatMode.FixedFloating3:
					res = "{0:F3}";
					break;
				case UnitFormatMode.VariableFloating4:
					res = "{0:G4}";
					break;
				case UnitFormatMode.VariableFloating1:
					res = "{0:G1}";
					break;
				case UnitFormatMode.AutomaticFloating:
					res = "{0:G}";
					break;
				case UnitFormatMode.AutomaticFloating8:
					res = "{0:G8}";
					break;
				case UnitFormatMode.Simple:
					res = "{0:0.0}";
					break;
				case UnitFormatMode.Automatic:
					res = "{0:G}";
					break;
				default:
					break;
			}
			return res;
		}

        /// <summary>
        /// Reverses the shift made by GetUnitFactor: it divides Value by the Div at FactorIndex and
        /// prints the prefix at FactorIndex plus (BaseUnitFactor - 5). In the volts example, index
        /// 6 divides 1500 by 1e3 to give 1.5 and prints the prefix at index 4, Milli, so 1500 µV
        /// shows as 1.50 mV in FixedFloating2. The {0} in unitsFormat receives the prefix text, or
        /// the ∞ sign in the overflow case.
        /// </summary>
        public static string FormatValue(double Value, UnitFactor BaseUnitFactor, 
			int FactorIndex, string unitsFormat, UnitFormatMode Mode, bool ShowUnits)
        {
            int iEnd = 0;
            // Index 0 means below the zero threshold, so the value prints as 0 with the prefix of
            // BaseUnitFactor itself.
            if (FactorIndex == 0)
            {
                Value = 0;
                iEnd = (int)(BaseUnitFactor);
            }
            else
            {
                const int iMax = 11;
                if (FactorIndex == iMax)
                {
                    string inf = "∞";
                    if(ShowUnits)
                        inf = string.Format(unitsFormat, inf);
                    return inf;
                }

                int d1 = (int)(BaseUnitFactor) - 5;

                Value = Value / UnitFactorConvert.UnitFactorList[FactorIndex].Div;
                iEnd = FactorIndex + d1;
            }

			StringBuilder result = new StringBuilder();
			result.Append(string.Format(GetNumericFormat(Value, Mode), Value));
            if (ShowUnits)
                result.AppendFormat(unitsFormat, UnitFactorConvert.UnitFactorList[iEnd].Str);

            return result.ToString();
        }

        /// <summary>
        /// Chooses the search range for each measure unit; each case's base factor matches the one
        /// ShowValue passes to FormatValue for the same unit, which keeps the shifted index
        /// consistent, so a new unit needs the same pairing in both places.
        /// </summary>
        public static int GetStandardUnitFactorIndex(double value, MeasureUnits mu = MeasureUnits.Volts)
        {
            switch (mu)
            {
                case MeasureUnits.Volts:
                    return GetUnitFactor(value, UnitFactor.Micro, UnitFactor.Micro, UnitFactor.Kilo, UnitFactor.Nano, true);
                case MeasureUnits.voltPerCentimetr:
                case MeasureUnits.voltPerMillimitr:
                    return GetUnitFactor(value, UnitFactor.Micro, UnitFactor.Micro, UnitFactor.Original, UnitFactor.Nano);
                case MeasureUnits.Volts_squared:
                    return GetUnitFactor(value, UnitFactor.Micro, UnitFactor.Micro, UnitFactor.Micro, UnitFactor.Nano, true);
                case MeasureUnits.Amper:
                    return GetUnitFactor(value, UnitFactor.Micro, UnitFactor.Micro, UnitFactor.Kilo, UnitFactor.Nano, true);
                case MeasureUnits.hz:
                    return GetUnitFactor(value, UnitFactor.Original, UnitFactor.Original, UnitFactor.Kilo, UnitFactor.Milli, true);
                case MeasureUnits.ohms:
                    return GetUnitFactor(value, UnitFactor.Original, UnitFactor.Original, UnitFactor.Mega, UnitFactor.Milli, true);
                case MeasureUnits.PhaseStab:
                case MeasureUnits.percent:
                    return GetUnitFactor(value, UnitFactor.Original, UnitFactor.Original, UnitFactor.Original, UnitFactor.Milli, true);
                case MeasureUnits.perTen_8thVolts:
                    return GetUnitFactor(value, UnitFactor.Original, UnitFactor.Original, UnitFactor.Original, UnitFactor.Milli, true);
                case MeasureUnits.perfecVolts:
                    return GetUnitFactor(value, UnitFactor.Original, UnitFactor.Original, UnitFactor.Original, UnitFactor.Milli, true);
                case MeasureUnits.seconds:
                    return GetUnitFactor(value, UnitFactor.Milli, UnitFactor.Milli, UnitFactor.Original, UnitFactor.Micro);
                default:
                    return GetUnitFactor(value, UnitFactor.Original, UnitFactor.Original, UnitFactor.Original, UnitFactor.Original, true);
             }
        }

        /// <summary>
        /// A FactorIndexOverride of -1 selects the index automatically; any other value must be a
        /// valid UnitFactorList index. UnitFormatOverride is used only for volts, percent, unitless
        /// and perTen_8thVolts, and for volts and percent an Automatic value becomes two or one
        /// fixed decimals.
        /// </summary>
        public static string ShowValue(double value, MeasureUnits mu = MeasureUnits.Volts, int FactorIndexOverride = -1, bool ShowUnits = true, UnitFormatMode UnitFormatOverride = UnitFormatMode.Automatic)
        {
            int factorIndex = FactorIndexOverride;
            if (factorIndex == -1)
            {
                factorIndex = GetStandardUnitFactorIndex(value, mu);
            }
            string UnitsFormat;
            if (ShowUnits)
                UnitsFormat = " " + "{0}" + GetUnitName(mu);
            else
                UnitsFormat = "{0}";
            switch (mu)
            {
                case MeasureUnits.Volts:
                    if(UnitFormatOverride == UnitFormatMode.Automatic)
                        UnitFormatOverride = UnitFormatMode.FixedFloating2;
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Micro, factorIndex, UnitsFormat, UnitFormatOverride, ShowUnits);
                case MeasureUnits.voltPerCentimetr:
                case MeasureUnits.voltPerMillimitr:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Micro, factorIndex, UnitsFormat, UnitFormatMode.Automatic, ShowUnits);
                case MeasureUnits.Volts_squared:
                    return UnitFactorConvert.FormatValue(value / UnitFactorConvert.UnitFactorList[factorIndex].Div, UnitFactor.Micro, factorIndex, UnitsFormat, 
                        UnitFormatMode.FixedFloating2, ShowUnits);
                // Amper reuses the volt unit name, so its format puts a √ sign in front of the
                // prefix.
                case MeasureUnits.Amper:
                    if (ShowUnits)
                        UnitsFormat = " √" + "{0}" + GetUnitName(mu);
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Micro, factorIndex, UnitsFormat, 
                        UnitFormatMode.FixedFloating2, ShowUnits);
                case MeasureUnits.hz:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, 
                        UnitFormatMode.FixedFloating2, ShowUnits);
                case MeasureUnits.ohms:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, UnitFormatMode.Automatic, ShowUnits);
                case MeasureUnits.PhaseStab:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, UnitFormatMode.Automatic, ShowUnits);
                case MeasureUnits.percent:
                    if (UnitFormatOverride == UnitFormatMode.Automatic)
                        UnitFormatOverride = UnitFormatMode.FixedFloating1;
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, UnitFormatOverride, ShowUnits);
                case MeasureUnits.unitless:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, UnitFormatOverride, ShowUnits);
                case MeasureUnits.perTen_8thVolts:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, UnitFormatOverride, ShowUnits);
                case MeasureUnits.BPM:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, UnitFormatMode.VariableFloating4, ShowUnits);
                case MeasureUnits.perfecVolts:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, UnitFormatMode.FixedFloating3, ShowUnits);
                case MeasureUnits.seconds:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Milli, factorIndex, UnitsFormat, UnitFormatMode.VariableFloating4, ShowUnits);
                default:
                    return UnitFactorConvert.FormatValue(value, UnitFactor.Original, factorIndex, UnitsFormat, UnitFormatMode.VariableFloating4, ShowUnits);
            }
        }

        /// <summary>
        /// GetStandardUnitFactorIndex returns 5 for a zero value in every case, so i2 reduces to
        /// (int)BaseUnitFactor and the header shows the base factor's prefix followed by the unit
        /// name; seconds with Milli gives the milli prefix plus the seconds name.
        /// </summary>
        private static string FormatUnits(MeasureUnits Units, UnitFactor BaseUnitFactor)
        {
            int unitStdFactor = UnitFactorConvert.GetStandardUnitFactorIndex(0, Units);
            string str = UnitFactorConvert.GetUnitName(Units);
            int unitFactor = (int)BaseUnitFactor - 5;
            int i2 = unitStdFactor + unitFactor;
            StringBuilder str_res = new StringBuilder();
            if (str != null)
            {
                if (Units == MeasureUnits.Amper)
                    str_res.Append("√");
                str_res.Append(UnitFactorConvert.UnitFactorList[i2].Str);
                str_res.Append(str);
            }
            return str_res.ToString();
        }

        /// <summary>
        /// Only seconds, hertz, percent, volts, squared volts and Amper get a header unit; every
        /// other unit returns null.
        /// </summary>
        public static string FormatUnitsForTableHeAder(MeasureUnits units)
        {
            string unitsFormat = null;
            if (units == MeasureUnits.seconds)
                unitsFormat = FormatUnits(units, UnitFactor.Milli);

            if (units == MeasureUnits.hz || units == MeasureUnits.percent)
                unitsFormat = FormatUnits(units, UnitFactor.Original);
            else if (units == MeasureUnits.Volts || units == MeasureUnits.Volts_squared || units == MeasureUnits.Amper)
                unitsFormat = FormatUnits(units, UnitFactor.Micro);
            return unitsFormat;
        }

		/// <summary>
		/// Returns the empty string for units without a case, so callers always get text to append.
		/// </summary>
		public static string GetUnitName(MeasureUnits Units)
		{
			switch (Units)
			{
                case MeasureUnits.Volts:
					return CommonStrings.Volt;
				case MeasureUnits.Volts_squared:
					return CommonStrings.Volt_sqr;
				case MeasureUnits.Amper:
					return CommonStrings.Volt;
				case MeasureUnits.hz:
					return CommonStrings.Herz;
				case MeasureUnits.ohms:
					return CommonStrings.Ohm;
				case MeasureUnits.seconds:
					return CommonStrings.Sec;
				case MeasureUnits.BPM:
					return CommonStrings.BPM;
				case MeasureUnits.db:
					return "db";
				case MeasureUnits.Newtons:
					return "N";
				case MeasureUnits.Pascal:
					return "Bar";
				case MeasureUnits.degree:
					return "[º]";
				case MeasureUnits.Celsius:
					return "ºC";
				case MeasureUnits.percent:
				case MeasureUnits.PhaseStab:
					return "%";
				case MeasureUnits.voltPerCentimetr:
					return CommonStrings.VoltPerCm;
				case MeasureUnits.voltPerMillimitr:
					return CommonStrings.VoltPermm;
				default:
					return "";
			}
		}
    }
}
