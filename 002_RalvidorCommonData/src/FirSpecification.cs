using Ralvidor.CommonData.Filtering;
using Ralvidor.Essentials;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Параметры цифрового фильтра
    /// </summary>
    [Serializable]
    public class FirSpecification : LibraryItem
    {
        /// <summary>
        /// Тип оконной функции
        /// </summary>
        [XmlAttribute(AttributeName = "WindowType")]
        public FFTWindowType WindowType;

        /// <summary>
        /// Порядок фильтра
        /// </summary>
        [XmlAttribute(AttributeName = "Order")]
        public int Order;

        /// <summary>
        /// Порядок фильтра по умолчанию
        /// </summary>
        public const int DefaultOrder = 640;

        /// <summary>
        /// Верхняя граница фильтра, Гц
        /// </summary>
        [XmlAttribute(AttributeName = "LowPass")]
        public double LowPass;

        /// <summary>
        /// Нижняя граница фильтра, Гц
        /// </summary>
        [XmlAttribute(AttributeName = "HighPass")]
        public double HighPass;

        /// <summary>
        /// Нормализовать ли амплитуды полученных коэффициентов?
        /// </summary>
        [XmlAttribute(AttributeName = "Normalize")]
        public bool NormalizeAmplitude;

        /// <summary>
        /// Минимальное значение Frequency
        /// </summary>
        public const double SamplingFrequencyMin = 125;

        /// <summary>
        /// Максимальное значение Frequency
        /// </summary>
        public const double SamplingFrequencyMax = 50000;
        public const double SamplingFrequencyDefault = 500;

        /// <summary>
        /// Частота дискретизации, для которой рассчитывается фильтр, Гц
        /// </summary>
        [XmlAttribute(AttributeName = "Frequency")]
        public double SamplingFrequency
        {
            get
            {
                return _SamplingFrequency;
            }
            set
            {
                // Zero stands for "not set", e.g. a missing attribute, and becomes 500 Hz. Other
                // values, even out-of-range ones, are kept until ValidateParameters.
                if (value == 0) _SamplingFrequency = DefaultSamplingFrequency;
                else _SamplingFrequency = value;
            }
        }
        double _SamplingFrequency = DefaultSamplingFrequency;
        const double DefaultSamplingFrequency = 500;

        /// <summary>
        /// Коэффициенты фильтра, вообще говоря, не сохраняемые, получаются расчетным путем
        /// </summary>
        [XmlIgnore]
        public float[] Coef;

        /// <summary>
        /// Коэффициенты фильтра, которые грузились из файла
        /// </summary>
        [XmlIgnore]
        public double[] preloadedCoef;

        /// <summary>
        /// Состояние полей при применении предварительно расчитанных фильтров
        /// </summary>
        [XmlIgnore]
        public ExternalCoefficientsState PreCalcState { get; private set; } = ExternalCoefficientsState.Unknown;  

        /// <summary>
        /// Путь к файлу предварительно расчитанных коэффициентов фильтра
        /// может принимать следующие значения
        /// param NONE
        /// param имя файла
        /// </summary>
        [XmlAttribute(AttributeName = "PrecalcCoeffFileName")]
        public string CoeffFilename;

        /// <summary>
        /// Типы каналов, для которых данный фильтр применим
        /// SimpleEEG, SimpleRefEEG, SimpleMEG, Simple Electro и сочетания этих значений
        /// </summary>
        [XmlIgnore]
        public UTID ChannelTypeSet = UTID.SimpleRefEEG;

        /// <summary>
        /// Serialization-only mirror of ChannelTypeSet, stored as a number because the flags value
        /// is written as an XML attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "Channels")]
        public uint _ChannelTypeSet
        {
            get
            {
                return (uint)ChannelTypeSet;
            }
            set
            {
                ChannelTypeSet = (UTID)value;
            }
        }

        /// <summary>
        /// Класс, содержащий параметры фильтра
        /// </summary>
        public FirSpecification()
        {
            WindowType = FFTWindowType.Hamming;
            Order = FirSpecification.DefaultOrder;
            LowPass = 8;
            HighPass = 12;
            NormalizeAmplitude = true;
            Coef = null;
            preloadedCoef = null;
            PreCalcState = ExternalCoefficientsState.None;
        }

        /// <summary>
        /// Класс, содержащий параметры фильтра
        /// </summary>
        /// <param name="LowPass">Верхняя граница фильтра, Гц</param>
        /// <param name="HighPass">Нижняя граница фильтра, Гц</param>
        /// <param name="Order">Порядок фильтра</param>
        public FirSpecification(double LowPass, double HighPass, int Order)
        {
            WindowType = FFTWindowType.Hamming;
            this.Order = Order;
            this.LowPass = LowPass;
            this.HighPass = HighPass;
            NormalizeAmplitude = true;
            Coef = null;
            preloadedCoef = null;
            PreCalcState = ExternalCoefficientsState.None;
        }

        /// <summary>
        /// Параметры фильтра для заданной полосы частот
        /// </summary>
        /// <param name="band"></param>
        public FirSpecification(Band band)
        {
            WindowType = FFTWindowType.Hamming;
            Order = DefaultOrder;
            LowPass = band.From;
            HighPass = band.To;
            NormalizeAmplitude = true;
            Coef = null;
            preloadedCoef = null;
            PreCalcState = ExternalCoefficientsState.None;
        }

        public float GetCoeffCheckSum()
        {
            float fSum = 0;

            if (Coef != null)
            {
                for (int i = 0; i < Coef.Length; i++)
                {
                    if (Coef[i] > 0) fSum += Coef[i];
                }
            }

            // Sums only the positive coefficients and scales small sums by 1000. For example a sum
            // of 0.75 gives 750, while 1500 is returned unchanged. With no coefficients the result
            // is 0.
            if (fSum < 1000) fSum *= 1000;

            return fSum;
        }

        /// <summary>
        /// Проверяет зарезервированные слова в свойстве FIRcoeff
        /// и соответственно меняет свойства объекта FIRspec
        /// </summary>
        void CheckPrecalState()
        {
            // With a file name set, Order follows the file: it is the number of loaded values, or
            // 0 if loading failed. That makes IsValid reject a filter whose file could not be
            // read. An empty name or the reserved word NONE means no file.
            if (!string.IsNullOrEmpty(CoeffFilename) && CoeffFilename != "NONE")
            {
                // The name is appended directly to GetFullPath(), so that path is expected to end
                // with a separator.
                string filename = GetFullPath() + CoeffFilename;
                PreCalcState = Read(filename, ref preloadedCoef);
                if (PreCalcState == ExternalCoefficientsState.OK)
                {
                    Order = preloadedCoef.Length;
                }
                else
                {
                    Order = 0;
                }
            }
            else
            {
                PreCalcState = ExternalCoefficientsState.None;
            }
        }

        public void Write(string filename)
        {
        }

        /// <summary>
        /// Чтение из файла
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="coeff"></param>
        /// <returns></returns>
        public ExternalCoefficientsState Read(string filename, ref double[] coeff)
        {
            if (File.Exists(filename))
            {
                try
                {
                    // A writable copy of the invariant culture with "." as the decimal separator,
                    // so files parse the same whatever the system locale is.
                    var ic = new CultureInfo(CultureInfo.InvariantCulture.Name);
                    ic.NumberFormat.NumberDecimalSeparator = ".";

                    using (var sr = new StreamReader(filename))
                    {
                        var l = new List<double>();

                        var text = sr.ReadToEnd();

                        // Pulls every number-like token out of the text, so separators, line
                        // breaks and surrounding words do not matter; a bare 0 is a number too.
                        // Tokens that fail to parse are skipped, not treated as errors.
                        var m = Regex.Matches(text, @"((?!0)|[-+]|(?=0+\.)|(?=0(?!\d)))(\d*\.)?\d+(e(|[-+]|(?=0+\.))\d+)?");
                        if (m.Count > 0)
                        {
                            foreach (Match match in m)
                            {
                                var value = 0.0;
                                if (Double.TryParse(match.Value, NumberStyles.Float,
                                                     ic, out value))
                                {
                                    l.Add(value);
                                }
                            }
                            // Matches that all failed to parse give FileNoValidValues, while no
                            // matches at all give FileNoValues. This lets callers tell the two
                            // cases apart.
                            if (l.Count > 0)
                            {
                                coeff = new double[l.Count];
                                for (int i = 0; i < l.Count; i++)
                                {
                                    coeff[i] = l[i];
                                }
                            }
                            else
                            {
                                return ExternalCoefficientsState.FileNoValidValues;
                            }
                        }
                        else
                        {
                            return ExternalCoefficientsState.FileNoValues;
                        }
                    }
                }
                catch (Exception)
                {
                    return ExternalCoefficientsState.FileReadException;
                }
            }
            else
            {
                return ExternalCoefficientsState.FileDoesNotExist;
            }
            return ExternalCoefficientsState.OK;
        }

        /// <summary>
        /// Recalculate the coefficients via IppCalculation
        /// </summary>
        /// <returns>True if success</returns>
        public bool RecalculateCoefficients(double SamplingFrequency)
        {
            bool bRecalc = false;
            // отсутствует файл
            if (PreCalcState == ExternalCoefficientsState.None)
            {
                // Computed coefficients are used only when no file is configured; a file in any
                // error state gives false without touching Coef.
                FirFilterCalculator fc = new FirFilterCalculator();

                if (fc.CalculateFilterParamIpp(this, SamplingFrequency))
                {
                    Coef = fc.GetFilterCoeffFloat();
                    bRecalc = true;
                }
                else
                {
                    // If the calculation fails, Coef becomes a zero-filled array of Order length,
                    // limited to 1..65535, or null. The method still returns false in that case.
                    if (Order > 0 && Order < 65536)
                    {
                        Coef = new float[Order];
                    }
                    else
                    {
                        Coef = null;
                    }
                }
            }
            // всё нормально, используём предварительно расчитанные коэффициенты
            else if (PreCalcState == ExternalCoefficientsState.OK)
            {
                // Loaded doubles are narrowed to float. Lengths of 65536 and above are refused,
                // the same limit as the computed path.
                if (preloadedCoef != null && preloadedCoef.Length > 0 && preloadedCoef.Length < 65536)
                {
                    Coef = new float[preloadedCoef.Length];
                    for (int i = 0; i < preloadedCoef.Length; i++)
                    {
                        Coef[i] = (float)preloadedCoef[i];
                    }
                    bRecalc = true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return bRecalc;
        }

        /// <summary>
        /// Валидирование параметров фильтра
        /// </summary>
        /// <returns>Признак валидности</returns>
        public bool IsValid()
        {
            // A band must have HighPass strictly above LowPass, and the filter needs at least one
            // coefficient.
            if (HighPass <= LowPass)
                return false;
            if (Order <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// Валидирование порядка фильтра
        /// </summary>
        /// <param name="order">Порядок фильтра</param>
        /// <returns>
        /// Значение из Orders, не меньшее order в случае,
        /// если таковоые имеются, иначе максимальный порядок
        /// фильтра из Orders
        /// </returns>
        public static int ValidateOrder(int order)
        {
            int found = 0;
            for (int i = 0; i < FirSpecification.Orders.Length; i++)
            {
                found = FirSpecification.Orders[i];
                if (found >= order)
                    break;
            }
            return found;
        }

        [XmlIgnore()]
        static int[] Orders = { 0, 32, 64, 96, 128, 192, 256, 320, 384, 448, 512, 640, 768, 896, 1024, 1280, 1536, 1792, 2048, 2560, 3072, 3584, 4096 };

        /// <summary>
        /// Валидирование типа оконной функции
        /// </summary>
        /// <param name="type">Тип оконной функции</param>
        /// <returns>Тот же тип оконной функции, если он имеется, иначе - Hamming</returns>
        public static FFTWindowType ValidateWindowType(FFTWindowType type)
        {
            if (type != FFTWindowType.Blackman &&
                type != FFTWindowType.Hamming &&
                type != FFTWindowType.Hann &&
                type != FFTWindowType.Square &&
                type != FFTWindowType.Triangle)
                type = FFTWindowType.Hamming;
            return type;
        }

        /// <summary>
        /// Валидирование всех параметров фильтра
        /// </summary>
        public override void ValidateParameters()
        {
            base.ValidateParameters();

            // The file state must be known first. Only computed filters have Order snapped to the
            // allowed list and WindowType checked, because a loaded file's length is kept as it
            // is.
            CheckPrecalState();

            if (PreCalcState == ExternalCoefficientsState.None)
            {
                Order = ValidateOrder(Order);
                WindowType = ValidateWindowType(WindowType);
            }
            else
            {
                // Preloaded coefficients are used as given, so no window applies.
                WindowType = FFTWindowType.None;
            }
            // Frequencies outside 125..50000 Hz are reset to 500 Hz and the item is marked
            // Modified so the change gets saved.
            if ((SamplingFrequency < SamplingFrequencyMin) || (SamplingFrequency > SamplingFrequencyMax))
            {
                SamplingFrequency = FirSpecification.SamplingFrequencyDefault;
                Parameters.Status = LibraryItemStatus.Modified;
            }
        }

        public override void UpdateDependentFiles(List<string> FileList)
        {
            if (FileList == null) return;
            if (!string.IsNullOrEmpty(CoeffFilename) && CoeffFilename != "NONE")
            {
                var fullpath = GetFullPath() + CoeffFilename;
                FileList.Add(fullpath);
            }
        }
        /// <summary>
        /// Compares only the band, Order, window and channel types. Coefficients, sampling
        /// frequency, normalization and the file name are not part of the comparison.
        /// </summary>
        public bool AreParametersEqual(FirSpecification firspec)
        {
            if (Order != firspec.Order) return false;
            if (HighPass != firspec.HighPass) return false;
            if (LowPass != firspec.LowPass) return false;
            if (WindowType != firspec.WindowType) return false;
            if (ChannelTypeSet != firspec.ChannelTypeSet) return false;
            return true;
        }

        /// <summary>
        /// Знаqение для меток в режиме "живого" сигнала
        /// </summary>
        /// <param name="OrderEnabled"></param>
        /// <param name="SamplingFrequencyEnabled"></param>
        /// <returns></returns>
        public string GetTextDescription(bool OrderEnabled, bool SamplingFrequencyEnabled = true)
        {
            string Fir = "";

            // G3 keeps three significant digits, so 0.53 shows as "0.53" and 12.345 as "12.3".
            if (OrderEnabled) Fir = string.Format("{0:G3}-{1:G3} {2} [{3}]", LowPass, HighPass, CommonStrings.Herz, Order);
            else Fir = string.Format("{0:G3}-{1:G3} {2}", LowPass, HighPass, CommonStrings.Herz);

            return Fir;
        }

        /// <summary>
        /// Для меток в режиме файла
        /// </summary>
        /// <returns></returns>
        public string GetWaterMarkText()
        {
            return GetTextDescription(false);
        }
        #region ICloneable Members

        public override object Clone()
        {
            var firspec = base.Clone() as FirSpecification;

            if (Coef != null)
            {
                firspec.Coef = (float[])Coef.Clone();
            }
            else
            {
                firspec.Coef = null;
            }
            if (preloadedCoef != null)
            {
                firspec.preloadedCoef = (double[])preloadedCoef.Clone();
            }
            else
            {
                firspec.preloadedCoef = null;
            }

            return firspec;
        }

        #endregion

        /// <summary>
        /// Сравнение двух фильтров
        /// </summary>
        /// <param name="fir1"></param>
        /// <param name="fir2"></param>
        /// <returns></returns>
        public static bool AreTheSame(FirSpecification fir1, FirSpecification fir2)
        {
            // Two nulls count as equal and exactly one null as different, so AreParametersEqual is
            // never called on null.
            if (fir1 == null && fir2 == null)
            {
                return true;
            }
            if ((fir1 != null && fir2 == null) || (fir1 == null && fir2 != null))
            {
                return false;
            }
            return fir1.AreParametersEqual(fir2);
        }
    }
}
