/*
 * Maps 36 gain codes, numbered 0 to 35 from the factor 700000 down to 1, to their numeric gain
 * factors. It also supplies lists of codes to choose from and steps between neighbouring codes. A
 * code's number is its index into GainFactorValues, so the enum order and the table order must
 * stay in step. Shift, Next and Prev move by index and clamp at the ends. GainCodeToGainFactor
 * falls back to the factor of code 23 for any number outside the table.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace Ralvidor.CommonData
{
    // Значения этого перечня (с 0 до 35) используются во внутренних данных библиотеки
    // для хранения значений коэффициента усиления ("чувствительности"). 
    // Числовые значения этого перечня отображаются в значения коэффициентов усиления через таблицу
    // GainFactorValues.
    public enum GainCode
    {
        /// <summary>
        /// Each step up by one moves to the next smaller factor, e.g. Gain100 = 23 is followed by
        /// Gain70 = 24.
        /// </summary>
        Gain700000 = 0,
        Gain500000 = 1,
        Gain300000 = 2,
        Gain200000 = 3,
        Gain150000 = 4,
        Gain100000 = 5,
        Gain70000 = 6,
        Gain50000 = 7,
        Gain30000 = 8,
        Gain20000 = 9,
        Gain15000 = 10,
        Gain10000 = 11,
        Gain7000 = 12,
        Gain5000 = 13,
        Gain3000 = 14,
        Gain2000 = 15,
        Gain1500 = 16,
        Gain1000 = 17,
        Gain700 = 18,
        Gain500 = 19,
        Gain300 = 20,
        Gain200 = 21,
        Gain150 = 22,
        Gain100 = 23,
        Gain70 = 24,
        Gain50 = 25,
        Gain30 = 26,
        Gain20 = 27,
        Gain15 = 28,
        Gain10 = 29,
        Gain7 = 30,
        Gain5 = 31,
        Gain3 = 32,
        Gain2 = 33,
        Gain1_5 = 34,
        Gain1 = 35
    };

    public static class GainCodeExtentions
    {
// для проверки типа значений коэффициента усиления:
        public const GainCode GainCodeMin = GainCode.Gain700000;
        /// <summary>
        /// GainCodeMin and GainCodeMax are 0 and 35, the same limits Shift clamps to.
        /// </summary>
        public const GainCode GainCodeMax = GainCode.Gain1;
        public const string SensitivityValueCategoryName = "Value";
        public const string SensitivityMainValueCategoryName = "MainValue";
        /// <summary>
        /// Index i holds the factor for code i, e.g. index 34 holds 1.5 for Gain1_5.
        /// </summary>
        public static double[] GainFactorValues;    // задаются в static ctor
        /// <summary>
        /// Lists every code once, in threes that share leading digits and differ by a factor of 100
        /// each, e.g. 700000, 7000, 70.
        /// </summary>
        public static GainCode[] codeset1 = {
            GainCode.Gain700000, GainCode.Gain7000, GainCode.Gain70,
            GainCode.Gain500000, GainCode.Gain5000, GainCode.Gain50,
            GainCode.Gain300000, GainCode.Gain3000, GainCode.Gain30, 
            GainCode.Gain200000, GainCode.Gain2000, GainCode.Gain20,
            GainCode.Gain150000, GainCode.Gain1500, GainCode.Gain15, 
            GainCode.Gain100000, GainCode.Gain1000, GainCode.Gain10,
            GainCode.Gain70000, GainCode.Gain700, GainCode.Gain7, 
            GainCode.Gain50000, GainCode.Gain500, GainCode.Gain5, 
            GainCode.Gain30000, GainCode.Gain300, GainCode.Gain3, 
            GainCode.Gain20000, GainCode.Gain200, GainCode.Gain2, 
            GainCode.Gain15000, GainCode.Gain150, GainCode.Gain1_5, 
            GainCode.Gain10000, GainCode.Gain100, GainCode.Gain1
        };
        /// <summary>
        /// Holds the same codes in the same order as codeset1; GetValuesList picks one of the two
        /// arrays by mode.
        /// </summary>
        public static GainCode[] codeset2 = {
            GainCode.Gain700000, GainCode.Gain7000, GainCode.Gain70,
            GainCode.Gain500000, GainCode.Gain5000, GainCode.Gain50,
            GainCode.Gain300000, GainCode.Gain3000, GainCode.Gain30, 
            GainCode.Gain200000, GainCode.Gain2000, GainCode.Gain20,
            GainCode.Gain150000, GainCode.Gain1500, GainCode.Gain15, 
            GainCode.Gain100000, GainCode.Gain1000, GainCode.Gain10,
            GainCode.Gain70000, GainCode.Gain700, GainCode.Gain7, 
            GainCode.Gain50000, GainCode.Gain500, GainCode.Gain5, 
            GainCode.Gain30000, GainCode.Gain300, GainCode.Gain3, 
            GainCode.Gain20000, GainCode.Gain200, GainCode.Gain2, 
            GainCode.Gain15000, GainCode.Gain150, GainCode.Gain1_5, 
            GainCode.Gain10000, GainCode.Gain100, GainCode.Gain1
        };

        /// <summary>
        /// Looks up the factor by the code's number. A number below 0 or past the table end returns
        /// GainFactorValues[23], which is 100; for example, (GainCode)40 gives 100.
        /// </summary>
        public static double GainCodeToGainFactor(GainCode code)
        {
            int iCode = (int)code;
            if ((iCode >= 0) && (iCode < GainFactorValues.Length))
                return GainFactorValues[iCode];
            else
                return GainFactorValues[23];
        }

        /// <summary>
        /// The static constructor runs before the class is first used, so GainFactorValues is
        /// filled before any lookup; its 36 entries follow the enum order.
        /// </summary>
        static GainCodeExtentions()
        {
            GainFactorValues =
                new double[] 
                {
                    700000, 500000, 300000, 200000, 150000, 100000,
                    70000, 50000, 30000, 20000, 15000, 10000,
                    7000, 5000, 3000, 2000, 1500, 1000,
                    700, 500, 300, 200, 150, 100,
                    70, 50, 30, 20, 15, 10,
                    7, 5, 3, 2, 1.5, 1
                };
        }

        /// <summary>
        /// Returns a fresh list holding Gain50, Gain70 and Gain100, in that order.
        /// </summary>
        public static List<GainCode> GetMainValuesList(VerticalScaleInteractionMode mode)
        {
            List<GainCode> list = new List<GainCode>();
            list.Add(GainCode.Gain50);
            list.Add(GainCode.Gain70);
            list.Add(GainCode.Gain100);

            return list;
        }

        /// <summary>
        /// Copies codeset1 when mode is Sensitivity_Value_Per_cm, and codeset2 otherwise, into a
        /// new list, so callers can change the result without touching the arrays.
        /// </summary>
        public static List<GainCode> GetValuesList(VerticalScaleInteractionMode mode)
        {
            List<GainCode> list = new List<GainCode>();

            if (mode == VerticalScaleInteractionMode.Sensitivity_Value_Per_cm)
            {
                foreach (GainCode gcode in codeset1)
                    list.Add(gcode);
            }
            else
            {
                foreach (GainCode gcode in codeset2)
                    list.Add(gcode);
            }

            return list;
        }

        // применяя к данному GainCode методы ниже, мы можем получить следующий/предыдущий GainCode
        // методы не проверяют input на валидность, но проверяют output.
        static public GainCode Shift(this GainCode code, int Dir)
        {
            int icode = (int)code;
            icode += Dir;
            // Clamping to 0..35 makes steps past either end stop there: Gain1 (35) shifted by +1
            // stays Gain1, and Gain700000 (0) shifted by -1 stays Gain700000. Gain100 (23) shifted
            // by +2 gives Gain50 (25).
            if (icode < (int)0)
                icode = (int)0;
            if (icode > (int)35)
                icode = (int)35;
            return (GainCode)icode;
        }
        static public GainCode Next(this GainCode code)
        {
            // Moves to the next smaller factor, e.g. Gain100 to Gain70.
            return code.Shift(+1);
        }
        static public GainCode Prev(this GainCode code)
        {
            // Moves to the next larger factor, e.g. Gain100 to Gain150.
            return code.Shift(-1);
        }
    }
}
