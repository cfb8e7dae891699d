/*
 * Describes how one marker kind is drawn: its type, text, layer, display style, link restrictions
 * and three colours, serialized as XML attributes or elements. The colours and the ID live in
 * XmlIgnore fields and reach the serializer through string properties that convert on every get
 * and set.
 */
using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
  [Serializable()]
  public class OccurrenceTemplate : LibraryItem
  {
    [XmlAttribute(AttributeName = "Type")]
    public GlobalOccurrenceType GlobalType;

    [XmlAttribute(AttributeName = "Text")]
    public string Text;

    [XmlAttribute(AttributeName = "Layer")]
    public int Layer;

    [XmlAttribute(AttributeName = "Ranged")]
    public int IntervalPresent;

    [XmlElement("Restrictions")]
    public OccurrenceLinkRestrictions LinkRestrictions;
    
    [XmlIgnore]
    public bool BioFeedbackModeRestriction;

    // Цвет текста
    [XmlIgnore]
    public UInt32 TextColor;
    /// <summary>
    /// TextColor, BackColor and FrameColor each pass through CommonProc.DWORDToStr and StrToDWORD
    /// with 16u, so only these string forms appear in the XML.
    /// </summary>
    [XmlAttribute(AttributeName = "TextColor")]
    public string TextRGBStr
    {
      get
      {
        return CommonProc.DWORDToStr(TextColor, 16u);
      }
      set
      {
        TextColor = CommonProc.StrToDWORD(value, 16u);
      }
    }

    // Цвет фона прямоугольника
    [XmlIgnore]
    public UInt32 BackColor;
    [XmlAttribute(AttributeName = "BackColor")]
    public string BackRGBStr
    {
      get
      {
        return CommonProc.DWORDToStr(BackColor, 16u);
      }
      set
      {
        BackColor = CommonProc.StrToDWORD(value, 16u);
      }
    }

    // Цвет границ прямоугольника
    [XmlIgnore]
    public UInt32 FrameColor;
    [XmlAttribute(AttributeName = "FrameColor")]
    public string FrameRGBStr
    {
      get
      {
        return CommonProc.DWORDToStr(FrameColor, 16u);
      }
      set
      {
        FrameColor = CommonProc.StrToDWORD(value, 16u);
      }
    }

    // Режим отображения
    [XmlAttribute(AttributeName = "Style")]
    public OccurrenceDisplayStyle DispStyle = OccurrenceDisplayStyle.Horizontal;

    // Идентификатор шаблона
    [XmlIgnore]
    public int ID = -1;
    [XmlAttribute(AttributeName = "ID")]
    public string __ID
    {
      get
      {
        // An ID of -1 means no identifier; the getter then returns null, so XmlSerializer omits
        // the attribute.
        if (ID != -1)
        {
          return ID.ToString();
        }
        else
        {
          return null;
        }
      }
      set
      {
        // Int32.TryParse sets newId to 0 on failure, so "abc" yields ID 0, not -1; only a null
        // value restores -1.
        if (value != null)
        {
          int newId = -1;
          Int32.TryParse(value, out newId);
          ID = newId;
        }
        else
        {
          ID = -1;
        }
      }
    }

    // Конструктор по умолчанию
    public OccurrenceTemplate():base()
    {
      GlobalType = GlobalOccurrenceType.Label;
      DispStyle = OccurrenceDisplayStyle.Horizontal;
      Layer = 0;
      Text = null;
      IntervalPresent = 0;
      FrameColor = 0xFF000000;
      BackColor = 0xFFFFFFFF;
      TextColor = 0xFF000000;
      // LinkRestrictions starts null, so the Restrictions element is left out of the XML until it
      // is assigned.
      LinkRestrictions = null;
    }
  }
}
