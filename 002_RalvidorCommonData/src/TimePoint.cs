/*
 * Defines time points with view and expanded offsets plus gap values, the points drawn for them,
 * and a container for a set of draw points with its area size and origin offset. TimePoint sorts
 * by view offset. Each class offers Clone, and the container copies its points one by one.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Collections.Generic;

    public class TimePoint : IComparable, ICloneable
    {
        public TimePointType PointType;
        public long ViewOffset;
        public long ExpandedOffset;
        public long Gap_;
        public long ComplexGap;
        public int Index;

        /// <summary>
        /// Compares only the two offsets; type, gaps and index are ignored. tp must not be null.
        /// This overload does not override object.Equals.
        /// </summary>
        public bool Equals(TimePoint tp)
        {
            return this.ViewOffset == tp.ViewOffset && this.ExpandedOffset == tp.ExpandedOffset;
        }

        /// <summary>
        /// Index is left at 0.
        /// </summary>
        public TimePoint(TimePointType PointType, long ViewOffset, long ExpandedOffset)
        {
            this.PointType = PointType;
            this.ViewOffset = ViewOffset;
            this.ExpandedOffset = ExpandedOffset;
            this.Gap_ = 0;
            this.ComplexGap = 0;
        }

        public override string ToString()
        {
            return this.PointType + " Voffset " + this.ViewOffset + " Eoffset " + this.ExpandedOffset + " Gap " + this.Gap_ + " ComplexGap " + this.ComplexGap;
        }

        /// <summary>
        /// Orders by ViewOffset alone, so two points with equal ViewOffset compare as 0 even when
        /// their ExpandedOffset differs and Equals returns false. obj must be a TimePoint.
        /// </summary>
        public int CompareTo(object obj)
        {
            TimePoint tp = this;
            TimePoint tp2 = obj as TimePoint;
            if (tp.ViewOffset > tp2.ViewOffset)
            {
                return 1;
            }
            else if (tp.ViewOffset < tp2.ViewOffset)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class TimeDrawPoint : ICloneable
    {
        public int X;
        public int Width;
        public TimePointDrawDataType datatype;
        public string Text;
        /// <summary>
        /// Width and Text stay at 0 and null until the caller sets them.
        /// </summary>
        public TimeDrawPoint(TimePointDrawDataType datatype, int X)
        {
            this.datatype = datatype;
            this.X = X;
        }

        public override string ToString()
        {
            // A null Text is printed as the word null.
            return this.X + " " + (this.Text ?? "null") + " " + this.datatype.ToString();
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class TimePointDrawData : ICloneable
    {
        /// <summary>
        /// The setters are private; SetData replaces all five values at once.
        /// </summary>
        public List<TimeDrawPoint> PointList { get; private set; }
        public int ID { get; private set; }
        public int AreaWidth { get; private set; }
        public int AreaLimit { get; private set; }

        /// <summary>
        /// Absolute expanded time point offset
        /// </summary>
        public long OriginOffset { get; private set; }

        public TimePointDrawData(int ID, int AreaWidth, int AreaLimit, long OriginOffset, List<TimeDrawPoint> PointList)
        {
            this.SetData(ID, AreaWidth, AreaLimit, OriginOffset, PointList);
        }

        /// <summary>
        /// Stores PointList by reference, so the caller's later changes to that list show up here.
        /// </summary>
        public void SetData(int ID, int AreaWidth, int AreaLimit, long OriginOffset, List<TimeDrawPoint> PointList)
        {
            this.ID = ID;
            this.AreaWidth = AreaWidth;
            this.AreaLimit = AreaLimit;
            this.OriginOffset = OriginOffset;
            this.PointList = PointList;
        }

        public object Clone()
        {
            // MemberwiseClone copies the numbers. The point list is then rebuilt from clones of
            // each point, so the copy shares no points with the original.
            TimePointDrawData pdd = this.MemberwiseClone() as TimePointDrawData;
            if (this.PointList != null)
            {
                pdd.PointList = new List<TimeDrawPoint>();
                foreach (TimeDrawPoint p in this.PointList)
                {
                    pdd.PointList.Add(p.Clone() as TimeDrawPoint);
                }
            }
            else
            {
                pdd.PointList = null;
            }

            return pdd;
        }
    }
}
