/*
 * Holds a weight matrix between UIDs in a list form that is stored in XML, and flattens it into
 * the int array w for fast lookup. DeployMatrixArray must run first: it finds the UID range with
 * GetMinMax, sets overallFromUID, overallSize and Simple, then writes each line's range values and
 * single values into w. GetIndex turns a UID into an offset within that range, and GetWeight reads
 * w with those offsets. When the list holds a single TO_ALL line, w is one vector shared by every
 * source instead of a square matrix. Clone drops the flattened array, so a copy must be deployed
 * again.
 */
using Ralvidor.Essentials;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Матрица связей
    /// </summary>
    [Serializable]
    public class AverageMatrix : LibraryItem
    {
        #region Публичные свойства

        /// <summary>
        /// Serialized as repeated MatrixLine elements; when DeployMatrixArray runs, a later line in
        /// this list overwrites cells set by an earlier one.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "MatrixLine")]
        public List<AverageMatrixLine> Lines = new List<AverageMatrixLine>();
        /// <summary>
        /// XML proxy for Mode: the attribute holds the enum as a number and goes through a byte
        /// cast in both directions, so only values 0 to 255 round-trip.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Mode")]
        public int __Mode
        {
            get { return (byte)Mode; }
            set { Mode = (AverageMatrixMode)((byte)value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public AverageMatrixMode Mode;

        /// <summary>
        /// Set by DeployMatrixArray when the only line is TO_ALL; w then holds one weight per UID,
        /// and GetWeight ignores its first index.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Simple;

        /// <summary>
        /// Flattened weights. In the square case they are row-major with overallSize columns, so
        /// cell (row, col) is w[row * overallSize + col]. Null until DeployMatrixArray runs with a
        /// non-null list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int[] w;

        /// <summary>
        /// True when any deployed weight is negative; recomputed at the end of each deployment.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool NegativePresent;

        /// <summary>
        /// UID range and its width, found during deployment; GetIndex and GetWeight use them, so
        /// they mean nothing before DeployMatrixArray.
        /// </summary>
        private UID overallFromUID;
        private UID overallToUID;
        private int overallSize;

        #endregion

        #region Публичные методы
        /// <summary>
        /// Очистить матрицу
        /// </summary>
        public void Clear()
        {
            Lines.Clear();
        }

        /// <summary>
        /// Получить вес в соответсвии с заданными проводниками
        /// </summary>
        /// <param name="FirstIndex">Первый проводник</param>
        /// <param name="SecondIndex">Второй проводник</param>
        /// <returns></returns>
        public int GetWeight(int FirstIndex, int SecondIndex)
        {
            // Both arguments are offsets from GetIndex, not UIDs; with overallSize 4, GetWeight(2,
            // 3) reads w[11].
            if (Simple)
            {
                return w[SecondIndex];
            }
            else
            {
                return w[FirstIndex * overallSize + SecondIndex];
            }
        }


        /// <summary>
        /// Приводит списочную структуру матрицы к одномерному массиву
        /// </summary>
        public void DeployMatrixArray(List<UID> uidlist)
        {
            // A null list drops any earlier deployment and leaves IsDeployed false.
            if (uidlist == null)
            {
                w = null;
                NegativePresent = false;
                return;
            }

            Simple = false;
            // Exactly one line addressed to TO_ALL selects the vector form; any other list yields
            // a square matrix.
            if (Lines.Count == 1 && Lines[0].UID == UID.TO_ALL)
            {
                Simple = true;
            }

            // The size spans every UID between the extremes, listed or not: UIDs 3 to 6 give size
            // 4, so a square w of 16 cells, all starting at 0.
            GetMinMax(out overallFromUID, out overallToUID);
            overallSize = overallToUID - overallFromUID + 1;
            if (Simple)
            {
                w = new int[overallSize];
            }
            else
            {
                w = new int[overallSize * overallSize];
            }

            // A line whose UID is outside the range gets FirstIndex -1, and its values are then
            // written down the whole column in every row.
            foreach (AverageMatrixLine Line in Lines)
            {
                int FirstIndex = GetIndex(Line.UID);
                //Вначале заполняем все строки
                foreach (WValue Value in Line.Values)
                {
                    // Range values are written in a first pass and single values in a second, so
                    // within one line a single value wins over a range covering the same UID.
                    if (Value is WRangeValue)
                    {
                        WRangeValue rv = Value as WRangeValue;
                        // A reversed range is skipped here and reported by IsValid. A range fills
                        // wvalue.Length consecutive UIDs starting at FromUID and does not use
                        // ToUID: FromUID 5 with three weights sets UIDs 5, 6 and 7.
                        if (rv.FromUID <= rv.ToUID)
                        {
                            for (int i = 0; i < rv.wvalue.Length; i++)
                            {
                                UID CurrentUID = (UID)((int)rv.FromUID + i);
                                // UIDs absent from uidlist are not written and keep the default 0.
                                if ((uidlist == null) || (uidlist.Contains(CurrentUID)))
                                {
                                    int CurrentIndex = GetIndex(CurrentUID);
                                    if (CurrentIndex > -1)
                                    {
                                        if (Simple == false)
                                        {
                                            if (FirstIndex > -1)
                                            {
                                                w[FirstIndex * overallSize + CurrentIndex] = rv.wvalue[i];
                                            }
                                            else
                                            {
                                                for (int j = 0; j < overallSize; j++)
                                                {
                                                    w[j * overallSize + CurrentIndex] = rv.wvalue[i];
                                                }
                                            }
                                        }
                                        else
                                        {
                                            w[CurrentIndex] = rv.wvalue[i];
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                //Затем остальные столбцы
                foreach (WValue Value in Line.Values)
                {
                    if (Value is WSingleValue)
                    {
                        WSingleValue sv = Value as WSingleValue;
                        UID CurrentUID = sv.UID;
                        if ((uidlist == null) || (uidlist.Contains(CurrentUID)))
                        {
                            int CurrentIndex = GetIndex(CurrentUID);
                            // A single value whose UID lies outside the range takes the else
                            // branch and sets every column of the row.
                            if (CurrentIndex > -1)
                            {
                                if (Simple == false)
                                {
                                    if (FirstIndex > -1)
                                    {
                                        w[FirstIndex * overallSize + CurrentIndex] = sv.wvalue;
                                    }
                                    else
                                    {
                                        for (int j = 0; j < overallSize; j++)
                                        {
                                            w[j * overallSize + CurrentIndex] = sv.wvalue;
                                        }
                                    }
                                }
                                else
                                {
                                    w[CurrentIndex] = sv.wvalue;
                                }
                            }
                            else
                            {
                                //Если в выбранном диапазоне нет эл. для которого выставлен вес неучастия, то нужно проставить это неучастие
                                for (int i = 0; i < overallSize; i++)
                                {
                                    // This overwrites the whole row, including range values and
                                    // earlier singles of the same line, while singles listed after
                                    // it still override their own cells. With FirstIndex -1 it
                                    // fills the whole matrix.
                                    if (Simple == false)
                                    {
                                        if (FirstIndex > -1)
                                        {
                                            w[FirstIndex * overallSize + i] = sv.wvalue;
                                        }
                                        else
                                        {
                                            for (int j = 0; j < overallSize; j++)
                                            {
                                                w[j * overallSize + i] = sv.wvalue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        w[i] = sv.wvalue;
                                    }
                                }
                            }
                        }
                    }
                }


            }
            // Scans the finished array and stops at the first negative weight.
            NegativePresent = false;
            for (int i = 0; i < w.Length; i++)
            {
                if (w[i] < 0) { NegativePresent = true; break; }
            }
        }
        /// <summary>
        /// Выполнено приведение Списочной структуры к одномерному массиву
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsDeployed { get { return (w != null) && (w.Length != 0); } }
        /// <summary>
        /// Минимальная "ось" массива
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public UID OverallFromUID { get { return overallFromUID; } }
        /// <summary>
        /// Максимальная "ось" массива
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public UID OverallToUID { get { return overallToUID; } }
        /// <summary>
        /// Размерность одномерного массива
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int OverallSize { get { return overallSize; } }


        /// <summary>
        /// Возвращает индекс элемента в одномерном массиве по элементу из UID
        /// </summary>
        /// <param name="UID"></param>
        /// <returns></returns>
        public int GetIndex(UID UID)
        {
            // Plain offset from the lower bound: with the range 3 to 6, UID 5 maps to 2 and UID 7
            // to -1.
            if ((int)UID < (int)overallFromUID)
            {
                return -1;
            }
            if ((int)UID > (int)overallToUID)
            {
                return -1;
            }
            return (int)UID - (int)overallFromUID;
        }

        #endregion

        #region Дополнительные методы
        /// <summary>
        /// Возвращает минимальный и максимальный UID
        /// </summary>
        /// <param name="_minUID"></param>
        /// <param name="_maxUID"></param>
        void GetMinMax(out UID _minUID, out UID _maxUID)
        {
            // 1000 and 0 are sentinels for min and max; TO_ALL entries never move them.
            _minUID = (UID)1000;
            _maxUID = (UID)0;
            foreach (AverageMatrixLine Line in this.Lines)
            {
                if (Line.UID != UID.TO_ALL)
                {
                    if (_minUID > Line.UID) _minUID = Line.UID;
                    if (_maxUID < Line.UID) _maxUID = Line.UID;
                }
                foreach (WValue Value in Line.Values)
                {
                    if (Value is WSingleValue)
                    {
                        WSingleValue sv = Value as WSingleValue;
                        if (sv.UID != UID.TO_ALL)
                        {
                            if (_minUID > sv.UID) _minUID = sv.UID;
                            if (_maxUID < sv.UID) _maxUID = sv.UID;
                        }
                    }
                    if (Value is WRangeValue)
                    {
                        WRangeValue rv = Value as WRangeValue;
                        // A range widens the bounds only by its FromUID on the low side and by its
                        // ToUID on the high side.
                        if (rv.FromUID != UID.TO_ALL)
                            if (_minUID > rv.FromUID) _minUID = rv.FromUID;
                        if (rv.ToUID != UID.TO_ALL)
                            if (_maxUID < rv.ToUID) _maxUID = rv.ToUID;
                    }
                }
            }
            // If no UID moved a sentinel, both bounds become TO_ALL, which DeployMatrixArray turns
            // into a size of 1.
            if ((_minUID == (UID)1000) || (_maxUID == (UID)0))
            {
                _minUID = UID.TO_ALL;
                _maxUID = UID.TO_ALL;
            }
        }

        /// <summary>
        /// Проверка матрицы на корректность
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Only range order is checked: any range with FromUID above ToUID makes the matrix
            // invalid, while overlaps and duplicates pass.
            foreach (AverageMatrixLine Line in Lines)
            {
                foreach (WValue Value in Line.Values)
                {
                    if (Value is WRangeValue)
                    {
                        WRangeValue rv = Value as WRangeValue;
                        if (rv.FromUID > rv.ToUID)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Parameters and each line get their own Clone copies. The copy gets w null and Simple
        /// true but keeps the old bounds, so it must be deployed again before GetWeight.
        /// </summary>
        public override object Clone()
        {
            AverageMatrix am = (AverageMatrix)this.MemberwiseClone();
            am.Parameters = (LibraryItemParameters)this.Parameters.Clone();
            am.Lines = new List<AverageMatrixLine>();
            foreach (AverageMatrixLine aml in this.Lines)
            {
                am.Lines.Add((AverageMatrixLine)aml.Clone());
            }
            am.Simple = true;
            am.w = null;
            return am;
        }

        #region Переопределение базовых методов


        /// <summary>
        /// The vector form prints on one line. The square form prints one text line per row, with
        /// the row width recomputed from the bounds to equal overallSize. Before deployment only
        /// the header is printed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Parameters.ToString() + " Mode=" + this.Mode.ToString());

            if (this.Simple)
            {
                if (this.w != null)
                {
                    for (int i = 0; i < this.w.Length; i++)
                    {
                        sb.Append(this.w[i].ToString() + " ");
                    }
                }
            }
            else
            {
                if (this.w != null)
                {
                    int d = (int)overallToUID - (int)overallFromUID + 1;
                    for (int i = 0; i < d; i++)
                    {
                        for (int j = 0; j < d; j++)
                        {
                            sb.Append(this.w[i * d + j].ToString() + " ");
                        }
                        sb.Append("\n");
                    }
                }
            }
            return sb.ToString();
        }
        #endregion
    }
}
