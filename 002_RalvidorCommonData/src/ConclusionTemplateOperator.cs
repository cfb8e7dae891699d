/*
 * Represents one operator of a conclusion template as XML attributes, with string wrapper
 * properties that turn those attributes into the typed fields Code, State and a nested
 * ActionOperator. Codes that cannot be parsed become OperatorCode.Invalid, and the raw text is
 * kept in the Reserved fields. GetDecodedParameterText turns the stored text into a button caption
 * or into the text inserted into the conclusion. Clone copies the nested action operator so that
 * edited copies stay separate from the source template.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
  /// <summary>
  /// Variable engine operator of conclusion template, a constituent of conclusion template entry
  /// </summary>
  [Serializable]
  public class ConclusionTemplateOperator : ICloneable
  {
    [XmlIgnore] public OperatorCode Code;	// код оператора
    [XmlAttribute(AttributeName = "Code")]
    public string CodeStr
    {
      get { return Code.ToString(); }
      set
      {
        if (value != null)
        {
          OperatorCode _Code;
          // Parsing is case-insensitive in effect because the input is upper-cased first, so
          // "goto" and "GOTO" give the same code.
          if (Enum.TryParse<OperatorCode>(value.ToUpper(),out _Code))
          {
            if (Code == OperatorCode.Invalid) ReservedOperatorCode = value;
            Code = _Code;
          }
          else
          {
            // Only the first unrecognised code text is kept, so a later bad value does not
            // overwrite it.
            if (string.IsNullOrEmpty(ReservedOperatorCode))
              ReservedOperatorCode = value;
            Code = OperatorCode.Invalid;
          }
        }
        else Code = OperatorCode.Invalid;
      }
    }
    public string ReservedOperatorCode;
    [XmlIgnore] public string ReservedActionOperatorCode;

    [XmlAttribute(AttributeName = "Text")] 
    public string PrimaryParameter;			// Первичный параметр оператора - выводимый текст
    [XmlAttribute(AttributeName = "AltText")] 
    public string SecondaryParameter;	// Альтернативный выводимый текст
    [XmlIgnore] public string Text;					// выводимый текст (рассчитывается из первичного или альтернативного в зависимости от режима работы - выбор из списка (альтернативный) или добавление в поле написания (первичный)
    [XmlIgnore] public int? State;						// Состояние оператора - для вариантов-опций шаблона
        // -1 - неопределенное (не вариант-опция)
        // 0 - не выбран
        // 1 - выбран
    [XmlAttribute("State")]
    public string StateStr
    {
      get
      {
        if (State == null) return null;
        return State.ToString();
      }
      set
      {
        if (value != null)
        {
          int _State;
          // Any non-integer text, and also null, leaves State as null, and the getter then leaves
          // the State attribute out on output.
          if (Int32.TryParse(value, out _State))
            State = _State;
          else
            State = null;
        }
        else State = null;
      }
    }

    [XmlIgnore]public ConclusionTemplateOperator ActionOperator;	// действительный оператор для команд типа REMOVE
    [XmlAttribute(AttributeName = "ActionCode")]
    public string ActionOperatorCode
    {
      get
      {
        if (ActionOperator == null) return null;
        return ActionOperator.Code.ToString();
      }
      set
      {
        if (value != null)
        {
          // The Label attribute may also have created ActionOperator already, so this only sets
          // the code on it. The result is the same whichever of the two attributes is read first.
          if (ActionOperator == null) ActionOperator = new ConclusionTemplateOperator();
          OperatorCode _Code;
          if (Enum.TryParse<OperatorCode>(value.ToUpper(), out _Code))
          {
            // если не удалось считать код операции (зарезервированный код из будущего), 
            // напоминаем информацию о создателе данного шаблона
            if (_Code == OperatorCode.Invalid)  ReservedActionOperatorCode = value; 
            ActionOperator.Code = _Code;
          }
          else
          {
            if (string.IsNullOrEmpty(ReservedActionOperatorCode))
              ReservedActionOperatorCode = value;
            ActionOperator.Code = OperatorCode.Invalid;
          }
        }
        else ActionOperator = null;
      }
    }
    [XmlAttribute(AttributeName = "Label")]
    public string ActionOperatorLabel
    {
      get
      {
        if (ActionOperator == null) return null;
        return ActionOperator.PrimaryParameter;
      }
      set
      {
        if (value != null)
        {
          // With a Label but no ActionCode, the nested operator defaults to GOTO, and the label
          // becomes its target text.
          if (ActionOperator == null) ActionOperator = new ConclusionTemplateOperator(OperatorCode.GOTO);
          ActionOperator.PrimaryParameter = value;
        }
      }
    }


    public string GetDecodedParameterText(StringDecodeMode Mode, bool UseAlternateIfAvailable = false)
    {
      string Text = "";
      // The alternate text is used only when it is asked for and is non-empty; otherwise the
      // primary text is used.
      if (UseAlternateIfAvailable && !string.IsNullOrEmpty(SecondaryParameter) )
        Text = SecondaryParameter;
      else Text = PrimaryParameter;
      if (string.IsNullOrEmpty(Text)) return "";

      // Raw mode returns PrimaryParameter unchanged, even when the alternate text was selected
      // above.
      if (Mode != StringDecodeMode.Raw)
      {
        // поиск разделителя между отображаемой частью кнопки и реально вставляемым в заключение текстом - вертикальная палка!
        int separator = Text.LastIndexOf('|');
        // The last '|' splits the text into a caption and the text to insert. For example,
        // "Norm|within limits" gives "Norm" in Display mode and "within limits" in the other
        // modes.
        if (separator != -1)
        {
          if (Mode == StringDecodeMode.Display)
          {
            Text= Text.Substring(0, separator);
          }
          else Text = Text.Substring(separator+1);
        }

        string newline = "";
        // A literal backslash-n sequence becomes a real line break only in Insert mode; in other
        // modes it is removed.
        if (Mode == StringDecodeMode.Insert)
          newline = Environment.NewLine;

        while (true)
        {
          if (Text.IndexOf("\\n") == -1) break;
          Text = Text.Replace("\\n", newline);
        }

        return Text;
      }
      else return this.PrimaryParameter;
    }

    public ConclusionTemplateOperator() 
    {}
    public ConclusionTemplateOperator(OperatorCode Code)
    {
      this.Code = Code;
    }
    public ConclusionTemplateOperator(OperatorCode Code, string PrimaryParameter)
    {
      this.Code = Code;
      this.PrimaryParameter = PrimaryParameter;
    }

    public override string ToString()
    {
      // Text is not set here, so this returns null until other code assigns it.
      return Text;
    }

    public object Clone()
    {
      ConclusionTemplateOperator Cloned = (ConclusionTemplateOperator)this.MemberwiseClone();
      // Strings are immutable, so the memberwise copy is enough for them. Only the nested operator
      // needs its own copy.
      if (this.ActionOperator != null) Cloned.ActionOperator = (ConclusionTemplateOperator)this.ActionOperator.Clone();
      else Cloned.ActionOperator = null;
      return Cloned;
    }
  }

}
