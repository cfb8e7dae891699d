/*
 * Holds feedback threshold settings: a user edge value, an active edge value, an auto-control mode
 * with its bias and averaging interval, and a low/high calibration pair. XmlSerializer writes them
 * as attributes of a single element. The edge value and the mode reach XML only through the string
 * and int wrapper properties, and ActiveEdgeValue is never written. Validate clamps the edge, bias
 * and interval into range, and SetDefaults or Inherit fill the persisted fields. The calibration
 * methods map raw values onto 0..1 between the two bounds and back.
 */
namespace Ralvidor.CommonData.Biofeedback
{
  using System;
  using System.Xml.Serialization;

  public class BiofeedbackAdjustParameters: ICloneable
  {
    [XmlIgnore]

    public const float DefaultEdgeValue = 0.57f;

    /// <summary>
    /// Runtime-only value: it is never written to XML, and Inherit does not copy it, so
    /// SetActiveEdgeValue is its only setter shown here.
    /// </summary>
    [XmlIgnore]

    public float ActiveEdgeValue;

    [XmlIgnore]

    public float UserEdgeValue;

    [XmlIgnore]
    public FeedbackAutoControlMode Mode;

    [XmlAttribute("Bias")]
    public float AutoEdgeBias;

    public const float AutoEdgeBiasMin = -25f;

    public const float AutoEdgeBiasMax = 25f;

    [XmlAttribute("Interval")]
    public int AutoEdgeAveragingInterval;
    public const int AutoEdgeAveragingIntervalMin = 100;
    public const int AutoEdgeAveragingIntervalMax = 60000;
    public const int AutoEdgeAveragingIntervalDefault = 10000;

    [XmlAttribute("CalLow")]
    
    public float CalibrationValueLow;

    
    [XmlAttribute("CalHigh")]
    public float CalibrationValueHigh;

    /// <summary>
    /// Uses exact float equality, so the result is true only when the stored value really changes,
    /// and callers can skip work on repeated identical values.
    /// </summary>
    public bool SetActiveEdgeValue(float _Value)
    {
      if (this.ActiveEdgeValue != _Value)
      {
        this.ActiveEdgeValue = _Value;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Persists UserEdgeValue as the "Edge" attribute, an integer string made by
    /// BFBTrackingParam.ConvertToBinary and read back by ConvertFromBinary. Text that does not
    /// parse as an int gives DefaultEdgeValue (0.57). The setter does not clamp the value; Validate
    /// does that.
    /// </summary>
    [XmlAttribute("Edge")]
    public string __EdgeValue
    {
      get
      {
        return BFBTrackingParam.ConvertToBinary(this.UserEdgeValue).ToString();
      }
      set
      {
        int val;

        if (int.TryParse(value, out val))
        {
          this.UserEdgeValue = (float)BFBTrackingParam.ConvertFromBinary(val);
        }
        else
        {
          this.UserEdgeValue = DefaultEdgeValue;
        }
      }
    }

    private float ValidateEdge(float edge)
    {
      if (edge > 1)
      {
        return 1;
      }
      if (edge < 0)
      {
        return 0;
      }
      return edge;
    }


    /// <summary>
    /// Writes Mode to XML as its underlying int. The setter casts any int without checking it
    /// against the enum's defined members.
    /// </summary>
    [XmlAttribute("Mode")]
    public int __AutoMode
    {
      get
      {
        return (int)Mode;
      }
      set
      {
        Mode = (FeedbackAutoControlMode)value;
      }
    }

    public float ValidateAutoEdgeBias(float bias)
    {
      if (bias < AutoEdgeBiasMin)
      {
        return AutoEdgeBiasMin;
      }

      if (bias > AutoEdgeBiasMax)
      {
        return AutoEdgeBiasMax;
      }
      return bias;
    }

    /// <summary>
    /// Formats with three significant digits and a percent sign, for example 12.345 gives "12.3 %".
    /// </summary>
    public string ShowBias()
    {
      return string.Format("{0:G3} %", AutoEdgeBias);
    }

    public int ValidateEdgeAveragingInterval(int interval)
    {
      if (interval < AutoEdgeAveragingIntervalMin)
      {
        return AutoEdgeAveragingIntervalMin;
      }
      if (interval > AutoEdgeAveragingIntervalMax)
      {
        return AutoEdgeAveragingIntervalMax;
      }
      return interval;
    }

    public string ShowResponse()
    {
      return ShowResponse(AutoEdgeAveragingInterval);
    }

    /// <summary>
    /// Zero returns "0" directly. Any other value is divided by 1000 and passed to
    /// CommonProc.ShowSimpleTime; values above 1000 pass false as its second argument. The default
    /// interval of 10000 therefore goes in as 10.0 with false.
    /// </summary>
    public static string ShowResponse(float value)
    {
      var text = "";
      if (value == 0)
      {
        return "0";
      }
      if (value > 1000)
      {
        text = CommonProc.ShowSimpleTime(value / 1000.0, false);
      }
      else
      {
        text = CommonProc.ShowSimpleTime(value / 1000.0);
      }
      return text;
    }

    #region Calibration

    public void SetCalibrationBounds(float ValueLow, float ValueHigh)
    {
      this.CalibrationValueLow = ValueLow;
      this.CalibrationValueHigh = ValueHigh;
      this.ValidateCalibrationBounds();
    }

    /// <summary>
    /// When the bounds are inverted, the low bound is set equal to the high one. Equal bounds then
    /// make IsCalibrationValid false and both conversion methods return 0.
    /// </summary>
    public void ValidateCalibrationBounds()
    {
      if (this.CalibrationValueLow > this.CalibrationValueHigh)
      {
        this.CalibrationValueLow = this.CalibrationValueHigh;
      }
    }

    /// <summary>
    /// The pair (low 0, high 1) that SetDefaults writes counts as not calibrated. Any other pair is
    /// valid only when high is strictly greater than low.
    /// </summary>
    public bool IsCalibrationValid
    {
      get
      {
        if (this.CalibrationValueHigh == 1 && this.CalibrationValueLow == 0)
        {
          return false;
        }

        if (this.CalibrationValueHigh > this.CalibrationValueLow)
        {
          return true;
        }
        return false;
      }
    }

    public float GetCalibratedValue(float TargetValue)
    {
      return GetCalibratedValue(TargetValue, this.CalibrationValueLow, this.CalibrationValueHigh);
    }

    /// <summary>
    /// Maps CalLow to 0 and CalHigh to 1 linearly and clamps the result into 0..1. For example,
    /// with low 0.2 and high 0.6, a target of 0.5 gives 0.3 / 0.4 = 0.75. Degenerate bounds return
    /// 0, which avoids dividing by zero.
    /// </summary>
    public float GetCalibratedValue(float TargetValue, float CalLow, float CalHigh)
    {
      if (CalLow >= CalHigh)
      {
        return 0;
      }
      var ret = (TargetValue - CalLow) / (CalHigh - CalLow);
      if (ret < 0)
      {
        ret = 0;
      }
      if (ret > 1)
      {
        ret = 1;
      }
      return ret;
    }

    /// <summary>
    /// Inverse of GetCalibratedValue: 0.75 with bounds 0.2 and 0.6 gives 0.75 * 0.4 + 0.2 = 0.5.
    /// Only negative results are clamped, so inputs above 1 give values above the high bound.
    /// </summary>
    public double GetDecalibratedValue(double TargetValue)
    {
      if (this.CalibrationValueLow >= this.CalibrationValueHigh)
      {
        return 0;
      }

      var ret = TargetValue * (this.CalibrationValueHigh - this.CalibrationValueLow) + this.CalibrationValueLow;

      if (ret < 0)
      {
        ret = 0;
      }

      return ret;
    }

    #endregion

    /// <summary>
    /// Clamps the edge into 0..1, the bias into -25..25 and the interval into 100..60000. It leaves
    /// the calibration bounds, the mode and ActiveEdgeValue unchanged.
    /// </summary>
    public void Validate()
    {
      this.UserEdgeValue = this.ValidateEdge(this.UserEdgeValue);
      this.AutoEdgeBias = this.ValidateAutoEdgeBias(this.AutoEdgeBias);
      this.AutoEdgeAveragingInterval = this.ValidateEdgeAveragingInterval(this.AutoEdgeAveragingInterval);
    }

    public void SetDefaults()
    {
      this.CalibrationValueLow = 0;
      this.CalibrationValueHigh = 1;
      this.UserEdgeValue = DefaultEdgeValue;
      this.Mode = FeedbackAutoControlMode.ManualEdge;
      this.AutoEdgeBias = 0;
      this.AutoEdgeAveragingInterval = AutoEdgeAveragingIntervalDefault;
    }

    /// <summary>
    /// A null argument leaves every field as it was. Otherwise it copies the same six persisted
    /// fields that SetDefaults sets, but not ActiveEdgeValue.
    /// </summary>
    public void Inherit(BiofeedbackAdjustParameters prevAdjust)
    {
      if (prevAdjust != null)
      {
        this.CalibrationValueLow  = prevAdjust.CalibrationValueLow;
        this.CalibrationValueHigh = prevAdjust.CalibrationValueHigh;
        this.UserEdgeValue        = prevAdjust.UserEdgeValue;
        this.Mode                 = prevAdjust.Mode;
        this.AutoEdgeBias         = prevAdjust.AutoEdgeBias;
        this.AutoEdgeAveragingInterval = prevAdjust.AutoEdgeAveragingInterval;
      }
    }


    /// <summary>
    /// Every field is a value type, so the memberwise copy shares no state with the original.
    /// </summary>
    public object Clone()
    {
      return this.MemberwiseClone() as BiofeedbackAdjustParameters;
    }

  }
}
