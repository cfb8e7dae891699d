using Ralvidor.Essentials;
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
  /// <summary>
  /// Edge drawing for signal graph, as the limit of <see cref="EdgePoints"/>
  /// </summary>
  public class EdgeParameters : ICloneable, IComparable
  {
    [XmlAttribute(AttributeName = "Edge")] public double EdgeFromValue = 0;  // edge definition
    public const float Wideness_Thin = 25;
    public const float Wideness_Normal = 50;
    public const float Wideness_Bold = 75;
    [XmlAttribute(AttributeName = "Enabled")] public Int32 EnabledState = 1;
    [XmlAttribute(AttributeName = "Wideness")] public float WidenessFactor = 1;
    /// <summary>
    /// Зафиксированное в конфиге значение цвета границы диапазона данных при отображении графика сигнала.
    /// По умолчанию черный.
    /// Для отображения следует использоваться значение, сформированное в переменной <see cref="DefaultColor"/>
    /// (вычисляется при вызове <see cref="EdgePointsControl.ComputeEdgeColors()"/>
    /// </summary>
    public ColorStorage Color = new ColorStorage(2151694400) ;

    /// <summary>
    /// Значения цветов границы диапазонов данных при отображении графика сигнала. Назначаются через
    /// EdgePointsControl.ComputeEdgeColor()
    /// </summary>
    public static ColorStorage DefaultColor = new ColorStorage(2155905152);
    public EdgeParameters() 
    {
     }
    public EdgeParameters(double EdgeValue, Color Col, float WidenessFactor)
    {
      this.EdgeFromValue = EdgeValue;
      // Color is set in place on the instance created by the field initializer.
      this.Color.Set(Col);;
      this.WidenessFactor = WidenessFactor;
    }
    #region ICloneable Members

    public object Clone()
    {
      EdgeParameters Clone = (EdgeParameters)this.MemberwiseClone();
      // The colour is cloned because the field initializer's instance would otherwise be shared
      // with the source.
      Clone.Color = (ColorStorage)this.Color.Clone();
      return Clone;
    }

    #endregion
    
#region IComparable Members

    /// <summary>
    /// Ordering uses EdgeFromValue alone, so sorting puts edges in ascending threshold order. An
    /// argument that is not an EdgeParameters throws InvalidCastException.
    /// </summary>
    int IComparable.CompareTo(object obj)
    {
      if (EdgeFromValue < ((EdgeParameters)obj).EdgeFromValue) return -1;
      if (EdgeFromValue > ((EdgeParameters)obj).EdgeFromValue) return 1;
      return 0;
    }
    #endregion
    
    public override string ToString()
    {
      // Always an empty string, so any list bound to these objects shows blank entries.
      return "";
    }
  }

  
}
