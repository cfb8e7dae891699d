/*
 * Keeps the time-axis layout of a trend view: total seconds of data, the active time aperture (the
 * seconds spanned by the visible page) and the scroll bounds inherited from LineLayoutParameters.
 * Each change to one of these refits the others. Two apertures are stored, one per
 * VariableTotalSamplesMode value, and ActiveAperture picks between them. In sweep mode, page
 * length over Overall equals aperture seconds over total seconds. In factor modes the page length
 * follows VirtualFactor, the ratio VAL / IAL. Validate must run before the other methods so that
 * both apertures exist when ActiveAperture.Mode is read.
 */
namespace Ralvidor.CommonData
{
    using Ralvidor.CommonData.DrawingToolbox;
    using System;
    using System.Text;
    using System.Xml.Serialization;

    public class TimeLineLayoutParameters : LineLayoutParameters
    {
        /// <summary>
        /// Persists InputTotalSeconsInc as whole milliseconds under the XML attribute TotalInc. For
        /// example, 2.5 s is written as FloorDown(2500.0), and reading 2500 gives back 2500 /
        /// 1000.0 = 2.5 s.
        /// </summary>
        [XmlAttribute(AttributeName = "TotalInc")]
        public int __InputTotalIncMilliseconds
        {
            get
            {
                return CommonProc.FloorDown(
                    this.InputTotalSeconsInc * SecondsStoreFactor);
            }
            set
            {
                this.InputTotalSeconsInc = (double)value / SecondsStoreFactor;
            }
        }

        [XmlIgnore]
        public const int Version = 3;
        [XmlElement(ElementName = "Version")]
        public static int _Version;

        #region ApertureTotalSeconds Property

        [XmlIgnore]
        private const double SecondsStoreFactor = 1000.0;

        private const double _InvalidSeconds = -12222.0;

        [XmlAttribute(AttributeName = "Absolute")]
        public bool AbsoluteTimeMode = true;

        /// <summary>
        /// This aperture is used when VariableTotalSamplesMode is true, and ApertureView below is
        /// used when it is false. Both are serialized, so each mode's choice survives a save.
        /// </summary>
        [XmlElement(ElementName = "ApertureInput")]
        public TrendTimeAperture ActiveTimeApertureVariable;

        [XmlElement(ElementName = "ApertureView")]
        public TrendTimeAperture ActiveTimeApertureFixed;

        [XmlIgnore]
        public double DPI { get; set; } = 96;

        /// <summary>
        /// Equals VAL / IAL and is recomputed only by UpdateVirtualAreaFactor. Factor-mode page
        /// lengths are Overall / VirtualFactor.
        /// </summary>
        [XmlIgnore]
        public double VirtualFactor { get; private set; } = 1;

        [XmlIgnore]
        public double IAL { get; private set; } = 100; // mm
        [XmlIgnore]
        public double VAL { get; private set; } = 100;

        /// <summary>
        /// в секундах
        /// </summary>
        [XmlIgnore]
        public double ApertureSweepMin { get; private set; }=-1;


        /// <summary>
        /// в секундах
        /// </summary>
        [XmlIgnore]
        public double ApertureSweepMax { get; private set; }= -1;

        /// <summary>
        /// A limit of -1 switches the matching clamp off, because ValidateApertureMinMax applies
        /// only bounds of zero or more. Validate sets sweep min 1, factor min 0.2 and factor max
        /// 3600.
        /// </summary>
        [XmlIgnore]
        public double ApertureFactorMin { get; private set; } = -1;

        [XmlIgnore]
        public double ApertureFactorMax { get; private set; } = -1;

        /// <summary>
        /// Records the total seconds the bounds were last resized for. RecalculateVirtualBounds
        /// skips its resize while this equals TotalSeconds, and the aperture setters reset it to -1
        /// to force the next resize.
        /// </summary>
        [XmlIgnore]
        public double TotalSecondsTarget = -1;

        /// <summary>
        /// Размер ввода общей продолжительности
        /// (секунд-единиц). Определяется пользователем.
        /// </summary>
        [XmlIgnore]
        public double InputTotalSeconsInc = 10;

        /// <summary>
        /// Lowest total that a sweep request may shrink TotalSeconds to in variable mode. The
        /// default -1 lets any positive request shrink it.
        /// </summary>
        [XmlIgnore]
        public double PageInputSecondsLimit = -1;

        public double GetVirtualAreaLength()
        {
            return GetVirtualAreaLength(ActiveAperture.Seconds);
        }

        /// <summary>
        /// Scales the total duration into a virtual length: TotalSeconds * DPI * 10 / (25.4 *
        /// seconds), where 25.4 is millimetres per inch. For 600 s total, 96 DPI and a 60 s
        /// aperture this gives 576000 / 1524 ≈ 378. Seconds of zero or less give 1.
        /// </summary>
        public double GetVirtualAreaLength(double seconds)
        {
            double RV = 1;
            if (seconds > 0)
            {
                RV = this.TotalSeconds * DPI * 10.0 /
                  ((double)25.4f * seconds);
            }
            return RV;
        }

        /// <summary>
        /// Inverse of GetVirtualAreaLength, taking the current virtual length as IAL scaled by
        /// Overall / Page. With Overall 1000, Page 250, IAL 100, 96 DPI and 600 s total, the length
        /// is 400 and seconds = 576000 / 10160 ≈ 56.7. VirtualBounds must be non-null with a
        /// non-zero Page; callers check the former.
        /// </summary>
        private double GetSecondsByVirtualBounds()
        {
            double BoundsLength = this.VirtualBounds.Overall /
              this.VirtualBounds.Page;
            double VirtualLengthCurrent = this.IAL * BoundsLength;
            return DPI * 10 * this.TotalSeconds /
              (VirtualLengthCurrent * (double)25.4f);
        }

        /// <summary>
        /// Example: val 400 and ial 100 give VirtualFactor 4, so a factor-mode page covers a
        /// quarter of Overall.
        /// </summary>
        public void UpdateVirtualAreaFactor(double val, double ial)
        {
            VAL = val;
            IAL=   ial;
            VirtualFactor = val / ial;
        }

        #endregion

        #region ActiveAperture

        /// <summary>
        /// The private setter writes whichever field the current mode selects. Switching
        /// VariableTotalSamplesMode afterwards exposes the other field unchanged.
        /// </summary>
        [XmlIgnore]
        public TrendTimeAperture ActiveAperture
        {
            get
            {
                if (this.VariableTotalSamplesMode)
                {
                    return this.ActiveTimeApertureVariable;
                }

                return this.ActiveTimeApertureFixed;

            }
            private  set
            {
                if (this.VariableTotalSamplesMode)
                {
                    this.ActiveTimeApertureVariable = value;
                }
                else
                {
                    this.ActiveTimeApertureFixed = value;
                }
            }
        }
        #endregion

        #region Aperture

        private bool UpdateActiveAperture_(double Seconds)
        {
            TrendTimeAperture Request = new TrendTimeAperture(
                this.ActiveAperture.Mode, Seconds, false);
            return UpdateActiveAperture(Request);
        }

        /// <summary>
        /// Prefers an entry of the shared TimeApertureList (built if empty) over a new object. When
        /// the request has positive seconds and an item is TheSameAs its mode and seconds, that
        /// item object itself becomes the active aperture. A request of -1 seconds, or one with no
        /// match, gets a new aperture with the requested mode and seconds. Returns true when the
        /// active aperture is no longer TheSameAs the previous one.
        /// </summary>
        private bool UpdateActiveAperture(TrendTimeAperture aperture)
        {
            TimeApertureList.ValidateStandardApertures(false);
            TrendTimeAperture CurrentAperture = this.ActiveAperture;
            TrendTimeAperture NewAperture = null;

            if (aperture.Seconds != -1 &&
                TimeApertureList.Items != null)
            {
                double Seconds = aperture.Seconds;
                // In fixed mode a request equal to the whole total is looked up as 0, so it can
                // match the list's 0 entry. For example, 600 s with a 600 s total searches for 0.
                if (!VariableTotalSamplesMode)
                {
                    if (Seconds == this.TotalSeconds)
                    {
                        Seconds = 0;
                    }
                }

                foreach (TrendTimeAperture Item in TimeApertureList.Items)
                {
                    if (aperture.Seconds > 0 && Item.TheSameAs(aperture.Mode, Seconds))
                    {
                        NewAperture = Item;
                        break;
                    }
                }
            }

            if (NewAperture == null)
            {
               
                    {
                        this.ActiveAperture = new TrendTimeAperture(aperture.Mode,
                            aperture.Seconds, true);
                    }
              
            }
            else
            {
                this.ActiveAperture = NewAperture;
            }
            return !this.ActiveAperture.TheSameAs(CurrentAperture);
        }

        /// <summary>
        /// Clamps the seconds to the mode's limits before applying them.
        /// </summary>
        private void SetActiveTimeAperture(TrendTimeApertureMode mode, double seconds)
        {
            ValidateApertureMinMax(mode, ref seconds);
            TrendTimeAperture Request = new TrendTimeAperture(mode, seconds, true);
            UpdateActiveAperture(Request);
        }

        public bool SetTimeApperture(TrendTimeAperture apperture, bool UserAction)
        {
            return SetTimeApperture(
                apperture.Mode, apperture.Seconds, UserAction);
        }
               /// <summary>
               /// Dispatches by mode group; a mode that is neither sweep nor factor leaves the
               /// aperture untouched. Returns whether the aperture seconds changed. With
               /// UserAction, the raw requested seconds, before any clamping, are kept in
               /// UserSelectedSeconds for UpdateCollapsedTimeParameters to restore.
               /// </summary>
               private bool SetTimeApperture(
           TrendTimeApertureMode Mode,
           double Seconds, bool UserAction)
        {
            double InitialAperture = this.ActiveAperture.Seconds;
            if (Mode.IsSweep())
            {
                SetSweepModeAperture(Seconds);
            }
            else if (Mode.IsFactor())
            {
                SetFactorModeAperture(Mode,Seconds);
            }
            bool RV = !(this.ActiveAperture.Seconds == InitialAperture);
            if(UserAction)
                UserSelectedSeconds = Seconds;
            return RV;
        }

        /// <summary>
        /// Zero or negative seconds mean the whole total. In variable mode TotalSeconds follows the
        /// request: with a 600 s total and limit -1, a 120 s request shrinks the total to 120, and
        /// a 900 s request grows it to 900. A request below PageInputSecondsLimit leaves the total
        /// as it was.
        /// </summary>
        private void SetSweepModeAperture(double seconds)
        {
            double seconds_ = 0;
            if (seconds <= 0)
            {
                seconds_ = this.TotalSeconds;
            }
            else
            {
                seconds_ = (double)seconds;
            }

            if (this.VariableTotalSamplesMode)
            {
                if (seconds_ < this.TotalSeconds)
                {
                    double LimeitedSeconds = (double)seconds_;
                    if (LimeitedSeconds >= PageInputSecondsLimit)
                        this.TotalSeconds = LimeitedSeconds;
                }
                else if (seconds_ > this.TotalSeconds)
                {
                    this.TotalSeconds = seconds_;
                }
            }

            SetActiveTimeAperture(
                TrendTimeApertureMode.Sweep, seconds_);
            // Forces the next RecalculateVirtualBounds to resize the page for the new aperture.
            this.TotalSecondsTarget = -1;
        }

        /// <summary>
        /// Zero or negative seconds return without any change, unlike sweep mode, where they mean
        /// the whole total.
        /// </summary>
        private void SetFactorModeAperture(TrendTimeApertureMode Mode,double seconds)
        {
            double Seconds = 0;
            Seconds = seconds;
            if(Seconds<=0)
                return;
            
            SetActiveTimeAperture(Mode,Seconds);
                this.TotalSecondsTarget = -1;
            
        }
        #endregion

        #region TotalSeconds

        [XmlIgnore]
        private double _totalSeconds;
        [XmlIgnore]
        public double TotalSeconds
        {
            get
            {
                return _totalSeconds;
            }
            private set
            {
                this._totalSeconds = value;
            }
        }

        [XmlIgnore]
        public bool VariableTotalSamplesMode
        {
            get { return _VariableTotalSamplesMode; }
            set { _VariableTotalSamplesMode = value; }
        }
        
        /// <summary>
        /// Clamps positive seconds in three steps. First it raises them to the mode minimum, but
        /// only if that minimum is zero or more and below TotalSeconds. Then, for Sweep, anything
        /// under 1 s becomes the whole total when the total is at least 1 s. Last, it cuts them to
        /// the maximum if that maximum is zero or more. Returns whether the seconds changed; zero
        /// and negative values pass unchanged. Example with factor limits 0.2 and 3600 and a 600 s
        /// total: 0.1 becomes 0.2, and 5000 becomes 3600.
        /// </summary>
        private bool ValidateApertureMinMax(
          TrendTimeApertureMode mode, ref double seconds)
        {
            bool RV = false;
            if (seconds > 0)
            {
                double
                  ApertureMin = this.GetApertureMin(mode),
                ApertureMax = this.GetApertureMax(mode);
                if (ApertureMin >= 0 && ApertureMin < this.TotalSeconds &&
                  seconds < (double)ApertureMin)
                {
                    seconds = (double)ApertureMin;
                    RV = true;
                }

                if(mode==TrendTimeApertureMode.Sweep)
                {
                    if (seconds < 1 && this.TotalSeconds >= 1)
                    {
                        seconds = TotalSeconds;
                        RV = true;
                    }
                }

                if (ApertureMax >= 0 &&
                  seconds > (double)ApertureMax)
                {
                    seconds = (double)ApertureMax;
                    RV = true;
                }
            }
            return RV;
        }

        /// <summary>
        /// Writes the clamped value back into the given aperture object. A null aperture or
        /// non-positive seconds leave it alone.
        /// </summary>
        private bool ValidateApertureMinMax(TrendTimeAperture aperture)
        {
            bool RV = false;
            if (aperture != null)
            {
                double Seconds = aperture.Seconds;
                if (Seconds > 0 &&
                  ValidateApertureMinMax(aperture.Mode, ref Seconds))
                {
                    aperture.Seconds = Seconds;
                    RV = true;
                }
            }
            return RV;
        }

        /// <summary>
        /// Derives the aperture from the current page size, the reverse of
        /// RecalculateVirtualBounds. In sweep mode, seconds = Page * TotalSeconds / Overall, e.g.
        /// 250 * 600 / 1000 = 150 s, and after clamping the page length is recomputed from those
        /// seconds. In factor modes, the seconds come from GetSecondsByVirtualBounds, VirtualFactor
        /// is rebuilt from them, and the page length is Overall / VirtualFactor. Returns true if
        /// the page was resized or the aperture changed.
        /// </summary>
        public bool RecalculateApertureSeconds(
            bool BeginCorrectionEnabled, bool EndCorrectionEnabled, bool UserAction)
        {
            bool RV = false;
            double Seconds = 0;
            double NewLength = 0;
            if (this.ActiveAperture.Mode.IsSweep())
            {
                if (this.VirtualBounds != null && this.TotalSeconds >= 0)
                {
                    Seconds = this.VirtualBounds.Page * this.TotalSeconds /
                      this.VirtualBounds.Overall;
                    ValidateApertureMinMax(this.ActiveAperture.Mode, ref Seconds);
                    NewLength = Seconds * this.VirtualBounds.Overall /
                      this.TotalSeconds;
                }
            }
            else if (this.ActiveAperture.Mode.IsFactor())
            {
                if (this.VirtualBounds != null && this.TotalSeconds >= 0)
                {
                    Seconds = GetSecondsByVirtualBounds();
                    ValidateApertureMinMax(this.ActiveAperture.Mode, ref Seconds);
                    double VirtualLength = GetVirtualAreaLength(Seconds);
                    UpdateVirtualAreaFactor(VirtualLength, this.IAL);
                    NewLength = this.VirtualBounds.Overall / this.VirtualFactor;
                }
            }

            // End correction keeps Begin and moves End; begin correction keeps End and moves
            // Begin. When both flags are set, only End moves. A positive new length reports a
            // change even if neither flag moves an edge.
            if (NewLength > 0)
            {
                if (EndCorrectionEnabled)
                {
                    double Begin = this.VirtualBounds.Begin;
                    double End = Begin + NewLength;
                    this.VirtualBounds.SetParameters_(Begin, false, End, true);
                }
                else if (BeginCorrectionEnabled)
                {
                    double End = this.VirtualBounds.End;
                    double Begin = End - NewLength;
                    this.VirtualBounds.SetParameters_(Begin, true, End, false);
                }
                RV = true;
            }

            if (UpdateActiveAperture_(Seconds))
            {
                RV = true;
            }
            // Records the derived seconds, after clamping, as the user's choice.
            if (UserAction)
                UserSelectedSeconds = Seconds;
            return RV;
        }

        /// <summary>
        /// AEEGFactor shares the Factor limits; other modes get -1, meaning no limit.
        /// </summary>
        public double GetApertureMin(TrendTimeApertureMode mode)
        {
            if (mode == TrendTimeApertureMode.Sweep)
            {
                return this.ApertureSweepMin;
            }
            else if (mode == TrendTimeApertureMode.Factor)
            {
                return this.ApertureFactorMin;
            }
            else if (mode == TrendTimeApertureMode.AEEGFactor)
            {
                return this.ApertureFactorMin;
            }
            return -1;
        }

        /// <summary>
        /// In variable mode sweep returns -1, so requests are not cut to ApertureSweepMax;
        /// SetSweepModeAperture lets TotalSeconds grow to match them instead.
        /// </summary>
        public double GetApertureMax(TrendTimeApertureMode mode)
        {
            if (mode==TrendTimeApertureMode.Sweep)
            {
                if(VariableTotalSamplesMode == true)
                    return -1;
                return this.ApertureSweepMax;
            }
            else if (mode == TrendTimeApertureMode.Factor)
            {
                return this.ApertureFactorMax;
            }
            else if (mode == TrendTimeApertureMode.AEEGFactor)
            {
                return this.ApertureFactorMax;
            }
            return -1;
        }

        /// <summary>
        /// With Explicit, the method stores the total and returns, leaving bounds and aperture
        /// alone; UpdateVariableSamplesParameters relies on this and adjusts the bounds itself.
        /// Otherwise the bounds and aperture are refitted when the total changed or the aperture
        /// had to be clamped. The first total after zero also rewinds the page: to the end in
        /// variable mode, to the beginning in fixed mode.
        /// </summary>
        public void SetTotalSeconds(double TotalSeconds_, bool Explicit)
        {
            double InitialTotalSeconds = TotalSeconds;
            TotalSeconds = TotalSeconds_;
            if(Explicit)
                return;

         
            
                bool AccordingToAperture = false;
                RecalculateVirtualBoundsMode RewindMode = RecalculateVirtualBoundsMode.None;

                if (this.ActiveAperture.Mode.IsSweep())
                {
                    double	
                    Seconds = this.ActiveAperture.Seconds;

                    if (VariableTotalSamplesMode)
                    {
                       
                        
                        // Coming from a total of 0, variable mode jumps the view to the end. A
                        // sweep wider than the total is cut to it, e.g. 900 s on a 600 s total
                        // becomes 600 s.
                        if (InitialTotalSeconds == 0)
                        {
                            RewindMode = RecalculateVirtualBoundsMode.RewindToEnd;
                        }
                        if (Seconds > this.TotalSeconds)
                        {
                            Seconds = this.TotalSeconds;
                            AccordingToAperture = true;
                        }
                    }
                    else
                    {
                        if (this.TotalSeconds > 0)
                        {
                            if (this.ActiveAperture != null)
                            {
                                // An aperture of 0 means the whole total, so it is refitted as the
                                // new total. In fixed mode, UpdateActiveAperture then looks that
                                // value up again as 0.
                                if (this.ActiveAperture.Seconds == 0 &&
                                    Seconds != this.TotalSeconds)
                                {
                                    Seconds = this.TotalSeconds;
                                    AccordingToAperture = true;
                                }
                            }

                            if (InitialTotalSeconds == 0)
                            {
                                RewindMode = RecalculateVirtualBoundsMode.RewindToBegin;
                            }

                            if (Seconds > this.TotalSeconds)
                            {
                                Seconds = this.TotalSeconds;
                                AccordingToAperture = true;
                            }
                        }
                    }

                    if (!AccordingToAperture)
                    {
                        if (InitialTotalSeconds != this.TotalSeconds)
                            AccordingToAperture = true;
                    }


                    // The bounds are recalculated first, with the old aperture, which
                    // RecalculateVirtualBounds itself caps at the total; the aperture is set
                    // afterwards.
                    if (AccordingToAperture)
                    {
                        RecalculateVirtualBounds(RewindMode);
                        SetActiveTimeAperture(TrendTimeApertureMode.Sweep, Seconds);
                    }
            }
                else if (this.ActiveAperture.Mode.IsFactor())
                {
                double	
                Seconds = this.ActiveAperture.Seconds;

                if (VariableTotalSamplesMode)
                {
                    if (InitialTotalSeconds == 0)
                    {
                        RewindMode = RecalculateVirtualBoundsMode.RewindToEnd;
                    }
                }
                else
                {
                    if (this.TotalSeconds > 0)
                    {
                        if (this.ActiveAperture != null)
                        {
                            // Same rules as the sweep branch, except that factor apertures are not
                            // cut to the total.
                            if (Seconds == 0 &&
                                Seconds != this.TotalSeconds)
                            {
                                Seconds = this.TotalSeconds;
                                AccordingToAperture = true;
                            }
                        }

                        if (InitialTotalSeconds == 0)
                        {
                            RewindMode = RecalculateVirtualBoundsMode.RewindToBegin;
                        }
                    }
                }

                if (!AccordingToAperture)
                {
                    if (InitialTotalSeconds != this.TotalSeconds)
                        AccordingToAperture = true;
                }


                if (AccordingToAperture)
                {
                    RecalculateVirtualBounds(RewindMode);
                    SetActiveTimeAperture(this.ActiveAperture.Mode, Seconds);
                }
            }
        }


        /// <summary>
        /// Where the page goes after a recalculation: left in place, moved to the end of Overall,
        /// or moved to the start.
        /// </summary>
        private enum RecalculateVirtualBoundsMode
        {
            None,
            RewindToEnd,
            RewindToBegin
        }

        /// <summary>
        /// Resizes the page only when TotalSeconds differs from TotalSecondsTarget, then records
        /// the total. In sweep mode, page length = seconds * Overall / TotalSeconds, with seconds
        /// capped at the total and 0 or less meaning the whole total; e.g. 150 s of 600 s on
        /// Overall 1000 gives 250. In factor modes, length = IAL * Overall / VAL, i.e. Overall /
        /// VirtualFactor. A length of Overall or more shows everything, and a zero total shows the
        /// whole range.
        /// </summary>
        private void RecalculateVirtualBounds(
          RecalculateVirtualBoundsMode RewindMode)
        {
            if (this.ActiveAperture.Mode.IsSweep())
            {
                if (this.TotalSeconds >= 0 &&
                    this.TotalSecondsTarget != this.TotalSeconds)
                {
                    this.TotalSecondsTarget = TotalSeconds;


                    double Seconds = this.ActiveAperture.Seconds;
                    if (Seconds > TotalSeconds)
                        Seconds = TotalSeconds;
                    if (Seconds <= 0)
                        Seconds = TotalSeconds;

                    if (this.VirtualBounds != null)
                    {
                        if (TotalSeconds > 0)
                        {
                            double NewLength = Seconds *
                              this.VirtualBounds.Overall / TotalSeconds;

                            if (NewLength >= this.VirtualBounds.Overall)
                            {
                                this.VirtualBounds.Begin = 0;
                                this.VirtualBounds.End = this.VirtualBounds.Overall;
                            }
                            else
                            {
                                // Example: Begin 800 with length 250 gives End 1050 > 1000, so End
                                // becomes 1000 and Begin 750.
                                this.VirtualBounds.End =
                                this.VirtualBounds.Begin + NewLength;
                                if (this.VirtualBounds.End > this.VirtualBounds.Overall)
                                {
                                    this.VirtualBounds.End = this.VirtualBounds.Overall;
                                    this.VirtualBounds.Begin = this.VirtualBounds.End -
                                  NewLength;
                                }
                            }
                        }
                        else
                        {
                            VirtualBounds.Begin = 0;
                            VirtualBounds.End = this.VirtualBounds.Overall;
                        }
                    }
                }
            }
            else if (this.ActiveAperture.Mode.IsFactor())
            {
                if (this.TotalSeconds >= 0 &&
                    this.TotalSecondsTarget != this.TotalSeconds)
                {
                    this.TotalSecondsTarget = TotalSeconds;

                    this.TotalSecondsTarget = TotalSeconds;
                    double Seconds = this.ActiveAperture.Seconds;

                    if (this.VirtualBounds != null)
                    {
                        if (TotalSeconds > 0)
                        {
                            double NewLength = IAL *
                              this.VirtualBounds.Overall / VAL;

                            if (NewLength >= this.VirtualBounds.Overall)
                            {
                                this.VirtualBounds.Begin = 0;
                                this.VirtualBounds.End = this.VirtualBounds.Overall;
                            }
                            else
                            {
                                this.VirtualBounds.End =
                                this.VirtualBounds.Begin + NewLength;
                                if (this.VirtualBounds.End > this.VirtualBounds.Overall)
                                {
                                    this.VirtualBounds.End = this.VirtualBounds.Overall;
                                    this.VirtualBounds.Begin =
                                        this.VirtualBounds.End -
                                  NewLength;
                                }
                            }
                        }
                        else
                        {
                            VirtualBounds.Begin = 0;
                            VirtualBounds.End = this.VirtualBounds.Overall;
                        }
                    }
                }
            }

             // The rewind runs even when the resize above was skipped. Page is read before Begin
             // changes, so the page length is kept.
             if (this.VirtualBounds != null)
            {
                if (RewindMode == RecalculateVirtualBoundsMode.RewindToEnd)
                {
                    double Page = this.VirtualBounds.Page;
                    this.VirtualBounds.Begin = this.VirtualBounds.Overall - Page;
                    this.VirtualBounds.End = this.VirtualBounds.Overall;
                }
                else if (RewindMode == RecalculateVirtualBoundsMode.RewindToBegin)
                {
                    double Page = this.VirtualBounds.Page;
                    this.VirtualBounds.Begin = 0;
                    this.VirtualBounds.End = Page;
                }
            }
        }

        /// <summary>
        /// Recalculation here uses no rewind and still depends on the TotalSecondsTarget check. It
        /// therefore resizes only after a total change or an aperture set.
        /// </summary>
        public override ScrollPositionBoundsDual GetVirtualBounds(
            bool RecalculateEnabled)
        {
            this.ValidateVirtualBounds();
            if (RecalculateEnabled)
            {
                RecalculateVirtualBounds(RecalculateVirtualBoundsMode.None);
            }

            return this.VirtualBounds;
        }

        /// <summary>
        /// Acts only when the mode equals Sweep, and assigns the total directly, bypassing
        /// SetTotalSeconds and its rewinds. An aperture of 0 (whole total) is restored to the
        /// user's last chosen seconds, or else kept at 0 with Begin 0. A narrower aperture is
        /// re-applied with Begin at StartSeconds, e.g. 120 s of 600 s on Overall 1000 gives Begin
        /// 200. Otherwise the aperture becomes 0 with Begin 0. The SetTimeApperture calls reset
        /// TotalSecondsTarget, so the final recalculation does resize.
        /// </summary>
        public void UpdateCollapsedTimeParameters(
             double StartSeconds, double TotalSeconds_)
        {
            if (this.ActiveAperture.Mode == TrendTimeApertureMode.Sweep)
            {
                Boolean EquilibriumMode = this.ActiveAperture.Seconds == 0;
                TotalSeconds = TotalSeconds_; 
                if (this.VirtualBounds != null)
                {
                        if (EquilibriumMode)
                        {
                            if (UserSelectedSeconds != -1)
                            {
                            // Passing false for UserAction leaves UserSelectedSeconds as it is.
                            SetTimeApperture(TrendTimeApertureMode.Sweep, UserSelectedSeconds, false);

                            }
                            else
                            { 
                                SetTimeApperture(TrendTimeApertureMode.Sweep, 0, false);
                                this.VirtualBounds.Begin = 0;
                            }
                        }
                        else if (this.ActiveAperture.Seconds <
                          this.TotalSeconds)
                        {
                            this.SetTimeApperture(this.ActiveAperture, false);
                            double NewBegin = StartSeconds *
                            this.VirtualBounds.Overall /
                              this.TotalSeconds;
                            this.VirtualBounds.Begin = NewBegin;
                        }
                        else
                        {
                            this.SetTimeApperture(this.ActiveAperture.Mode,0, false);
                        double NewBegin = 0;
                         this.VirtualBounds.Begin = NewBegin;
                        }
                }
                this.RecalculateVirtualBounds(RecalculateVirtualBoundsMode.None);
            }


        }
        #endregion

        #region Validate, Implant, ToString and etc

        /// <summary>
        /// The order matters. The total is stored without refitting, VirtualFactor is rebuilt for
        /// the active aperture, and only then are the bounds fetched with recalculation, which in
        /// factor modes reads IAL and VAL. The page is then pinned to the end of Overall in sweep
        /// mode, and in factor modes only when VirtualFactor is above 1 (VAL &gt; IAL).
        /// </summary>
        public void UpdateVariableSamplesParameters(double NewTotalSeconds)
        {
            this.SetTotalSeconds(NewTotalSeconds, true);
            double
                VirtualLengthNew = this.GetVirtualAreaLength();
            UpdateVirtualAreaFactor(
                VirtualLengthNew,this.IAL);

            ScrollPositionBoundsDual VBounds =
                this.GetVirtualBounds(true);
            if (this.ActiveAperture.Mode.IsSweep())
            {
                double Page = VBounds.Page;
                VBounds.End = VBounds.Overall;
                VBounds.Begin = VBounds.Overall - Page;
            }
            else if (this.ActiveAperture.Mode.IsFactor() &&
              this.VAL>this.IAL)
            {
                double Page = VBounds.Page;
                VBounds.End = VBounds.Overall;
                VBounds.Begin = VBounds.Overall - Page;
            }
        }

        /// <summary>
        /// Replaces missing apertures with Sweep 0 (whole total), so both exist after this call.
        /// The apertures are clamped before the limits below are assigned, so that clamping uses
        /// the limits in force before this call, which are -1 on a new object.
        /// </summary>
        public override void Validate()
        {
            if (this.ActiveTimeApertureVariable == null)
            {
                this.ActiveTimeApertureVariable = new TrendTimeAperture(
                    TrendTimeApertureMode.Sweep, 0, false);
            }
            if (this.ActiveTimeApertureFixed == null)
            {
                this.ActiveTimeApertureFixed = new TrendTimeAperture(
                    TrendTimeApertureMode.Sweep, 0, false);
            }

            ValidateApertureMinMax(this.ActiveTimeApertureVariable);
            ValidateApertureMinMax(this.ActiveTimeApertureFixed);


            ApertureSweepMin = 1;	/// в секундах
            ApertureSweepMax = -1;  // в секундах
            ApertureFactorMin = 0.2;
            ApertureFactorMax = 3600;

            this.ValidateVirtualBounds();

            // Keeps the input increment within 1..3600 s: 0 becomes 1, and 5000 becomes 3600.
            if (InputTotalSeconsInc <= 0)
            {
                InputTotalSeconsInc = 1;
            }
            if (InputTotalSeconsInc > 3600)
            {
                InputTotalSeconsInc = 3600;
            }
        }

        /// <summary>
        /// The base clone has already copied VirtualBounds. Here only the active aperture is cloned
        /// into the copy, chosen through the copy's own mode flag, which matches this one. The
        /// other aperture field keeps the reference that MemberwiseClone copied.
        /// </summary>
        public override object Clone()
        {
            TimeLineLayoutParameters RV = base.Clone() as
                TimeLineLayoutParameters;
            if (this.ActiveAperture != null)
            {
                RV.ActiveAperture = (this.ActiveAperture.Clone() as TrendTimeAperture);
            }
            else
            {
                RV.ActiveAperture = null;
            }

            return RV;
        }
        /// <summary>
        /// Copies the aperture choices (as clones), the four limits and AbsoluteTimeMode from
        /// targetPars. Totals, bounds, DPI, VAL, IAL and the mode flag stay as they are.
        /// </summary>
        public void Implant
        ( TimeLineLayoutParameters targetPars)
            {
                if(targetPars.ActiveTimeApertureVariable != null)
                {
                    this.ActiveTimeApertureVariable = (targetPars.ActiveTimeApertureVariable).Clone() as TrendTimeAperture;
                }
                    else
                {
                    this.ActiveTimeApertureVariable = null;
                }

                if (targetPars.ActiveTimeApertureFixed != null)
                {
                    this.ActiveTimeApertureFixed = (targetPars.ActiveTimeApertureFixed).Clone() as TrendTimeAperture;
                }
                else
                {
                    this.ActiveTimeApertureFixed = null;
                }

            ApertureFactorMax = targetPars.ApertureFactorMax;
            ApertureFactorMin = targetPars.ApertureFactorMin;
            ApertureSweepMin = targetPars.ApertureSweepMin;
            ApertureSweepMax = targetPars.ApertureSweepMax;
            AbsoluteTimeMode = targetPars.AbsoluteTimeMode;
        }
        public override string ToString()
        {
            StringBuilder SB = new StringBuilder();
            SB.AppendLine("");
            SB.AppendLine("Total seconds: " + this.TotalSeconds.ToString());
            if (this.ActiveTimeApertureVariable != null)
            {
                SB.AppendLine(
                  "ActiveAperture V: " + this.ActiveTimeApertureVariable.ToString());
            }
            else
            {
                SB.AppendLine("ActiveAperture V not set");
            }

            if (this.ActiveTimeApertureFixed != null)
            {
                SB.AppendLine(
                  "ActiveAperture F: " + this.ActiveTimeApertureFixed.ToString());
            }
            else
            {
                SB.AppendLine("ActiveAperture F not set");
            }

            return SB.ToString();
        }
        #endregion

        /// <summary>
        /// -1 means no user choice has been recorded. Otherwise it holds the raw seconds of the
        /// last user action, which UpdateCollapsedTimeParameters restores in whole-total sweep
        /// mode.
        /// </summary>
        [XmlIgnore]
        private double UserSelectedSeconds = -1;
        /// <summary>
        /// True by default, so ActiveAperture reads ActiveTimeApertureVariable until this is
        /// changed.
        /// </summary>
        [XmlIgnore]
        private bool _VariableTotalSamplesMode = true;
    }
}
