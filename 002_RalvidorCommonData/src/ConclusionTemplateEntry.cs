using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
  /// <summary>
  /// Variable engine conclusion template entry, containing an actual template
  /// </summary>
  [Serializable]
  public class ConclusionTemplateEntry : ICloneable
  {
    [XmlAttribute(AttributeName = "Label")] 
    public string Label;
    [XmlAttribute(AttributeName = "FileName")]
    public string FileName;
    /// <summary>
    /// список операторов записи шаблона
    /// </summary>
    [XmlElement(ElementName ="Operator")]
    public List<ConclusionTemplateOperator> Operators = new List<ConclusionTemplateOperator>();
    /// <summary>
    /// список элементов-опций шаблона (параметры кнопок)
    /// </summary>
    [XmlIgnore]
    public List<ConclusionTemplateOperator> Options = new List<ConclusionTemplateOperator>();

    [XmlIgnore] public int SelectCount = 0; // количество выбранных в данный момент элементов шаблона

    /// <summary>
    /// признак наличия заключительного "." или "," в случае множественного или одиночного выбора
    /// False - Нет точки и запятой в конце
    /// True - Точка и запятая в конце
    /// </summary>
    [XmlIgnore] public bool AutoPunctEnabled = true;

    [XmlAttribute(AttributeName = "Auto")] 
    public string AutoPunctEnabledStr
    {
      get
      {
        if (AutoPunctEnabled == false) return "0";
        return null;
      }
      set
      {
        // Any value other than "0" enables auto punctuation, and a missing attribute also means
        // enabled; the getter writes only "0", so the default is omitted from the XML.
        if (value != null) AutoPunctEnabled = ((value == "0") ? 0 : 1) != 0;
        else AutoPunctEnabled = true;
      }
    }
    /// <summary>
    /// признак множественности выбора сообщений в данном шаблоне
    /// False - одиночный
    /// True - множественный
    /// </summary>
    [XmlIgnore] public bool MultiEnabled = false;

    [XmlAttribute(AttributeName = "Multi")] 
    public string MultiEnabledStr
    {
      get 
      {
        if (MultiEnabled) return "1";
        return null;
      }
      set
      {
        // Any non-null value except "0" turns multiple selection on; a missing attribute means
        // single selection, and the getter emits "1" only when enabled.
        if (value != null) MultiEnabled = ((value == "0") ? 0 : 1) != 0;
        else MultiEnabled = false;
      }
    }


    /// <summary>
    /// Признак открывания этого шаблона в виде меню 
    /// </summary>
    [XmlIgnore] public bool MenuEnabled = false;
    [XmlAttribute(AttributeName = "Menu")]
    public string MenuEnabledStr
    {
      get
      {
        if (MenuEnabled) return "1";
        return null;
      }
      set
      {
        if (value != null) MenuEnabled = ((value == "0") ? 0 : 1) != 0;
        else MenuEnabled = false;
      }
    }

    /// <summary>
    /// Признак разрешенности редактирования данного шаблона в поле написания заключения
    /// </summary>
    [XmlIgnore] public bool EditEnabled = false;
    [XmlAttribute(AttributeName = "Edit")]
    public string EditEnabledStr
    {
      get
      {
        if (EditEnabled) return "1";
        return null;
      }
      set
      {
        if (value != null) EditEnabled = ((value == "0") ? 0 : 1) != 0;
        else EditEnabled = false;
      }
    }

    /// <summary>
    /// Признак необходимости отображения данного шаблона или наоборот -
    /// -1 - непонятно, что делать, -> использовать эвристику
    /// 0 - данный шаблон не отображается
    /// 1 - данный шаблон отображается всегда
    /// </summary>
    [XmlIgnore] public int ShowState = -1;

    [XmlAttribute(AttributeName = "Show")]
    public string ShowEnabledStr
    {
      get
      {
        if (ShowState == 1) return "1";
        if (ShowState == 0) return "0";
        return null;
      }
      set
      {
        // Only "0" and "1" are recognised; any other text falls back to -1, the heuristic state,
        // which the getter writes back as a missing attribute.
        if (value != null)
        {
          if (value == "0")  ShowState = 0;
          else if (value == "1")  ShowState = 1;
          else ShowState = -1;
        }
        else ShowState = -1;
      }
    }


    public ConclusionTemplateEntry()
    {
    }

    public ConclusionTemplateEntry(string LabelName)
    {
      Label = LabelName;
    }

    /// <summary>
    /// Количество выбранных в данный момент элементов списка Options.
    /// </summary>
    public int GetSelectCount()
    {
      // A null or empty Options list counts as zero selected, so this is safe to call before
      // UpdateOptionsList.
      if (Options == null) return 0;
      if (Options.Count == 0) return 0;

      // This local shadows the SelectCount field, which is left unchanged here.
      int SelectCount = 0;
      foreach (var o in Options)
      {
        if (o.State == 1) SelectCount += 1;
      }
      return SelectCount;
    }

    /// <summary>
    /// Проверяет, что если среди опций шаблона нет выбранных (State = 1), то первая становится выбранной (State = 1).
    /// Формирует новый список выбранных опций шаблона
    /// </summary>
    public int UpdateOptionsList()
    {
      // Options is rebuilt from scratch, so it must be called again whenever Operators changes;
      // the OPTION objects are shared with Operators, not copied.
      Options = new List<ConclusionTemplateOperator>();
      ConclusionTemplateOperator FirstOption = null;
      int SelectCount = 0;
      foreach (var o in Operators)
      {
        if (o.Code == OperatorCode.OPTION)
        {
          if (FirstOption == null) FirstOption = o;
          if (o.State == 1) SelectCount += 1;
          Options.Add(o);
        }
      }
      // At least one option is always selected after this call. For example, options with states
      // 0, 0, null get the first set to 1 and return 1.
      if (SelectCount == 0 && FirstOption != null)
      {
        FirstOption.State = 1;
        SelectCount = 1;
      }
       
      return SelectCount;
    }
    /// <summary>
    /// Ищет в списке реально записываемых конструкций первый оператор, совпадающий с заданным
    /// </summary>
    public ConclusionTemplateOperator GetExistingOperator(OperatorCode OpCode)
    {
      foreach (var o in Operators)
      {
        if (o.Code == OpCode) return o;
      }
      return null;
    }

    /// <summary>
    /// Возвращает оператор, содержащий информацию о типе перемещения по списку шаблонов
    /// Внимание, результат работы функции сейчас зависит от значения поля State выбранных вариантов ответов! 
    /// Имеется в виду, что результат будет некорректным, если в шаблоне выбрано более одного варианта ответа.
    /// </summary>
    /// <returns>Оператор, содержащий информацию о типе перемещения (не путать с оператором перевода строки!).
    /// NULL - если такового нет в данном шаблоне.
    /// </returns>
    public ConclusionTemplateOperator GetMoveOperator()
    {
      ConclusionTemplateOperator MoveOperator = null;
      foreach (var o in Operators)
      {
        // просматриваем все выбранные варинаты ответов и собираем у всех внутренний оператор перемещения
        if (o.Code == OperatorCode.OPTION)
        {
          // No break here, so with several selected options the last one's action wins, which is
          // why more than one selection gives an unreliable result.
          if (o.State == 1 && o.ActionOperator != null) MoveOperator = o.ActionOperator;
        }
      }
      // если этого оператора нет в опциях, смотрим все операторы. Среди них можем найти этот внутренний!
      if (MoveOperator == null)
      {
        foreach (var o in Operators)
        {
          if (o.Code == OperatorCode.TEXT)
          {
            // As with options, the last TEXT operator carrying an action wins.
            if (o.ActionOperator != null) MoveOperator = o.ActionOperator;
          }
        }
      }
      // если и это не помогло, возможно он прграмный... Один из трех :
      if (MoveOperator == null)
      {
        foreach (var o in Operators)
        {
          // Here the first GOTO, GOSUB or RETURN wins, unlike the loops above, which keep the last
          // match.
          if (o.Code == OperatorCode.GOTO || o.Code == OperatorCode.GOSUB || o.Code == OperatorCode.RETURN)
          {
            MoveOperator = o;
            break;
          }
        }
      }
      return MoveOperator;
    }

    /// <summary>
    /// Для обеспечения корректного клонирования шаблонов при внесении изменений
    /// (чтобы не портились изначальные шаблоны)
    /// </summary>
    public object Clone()
    {
      // MemberwiseClone shares the Options list with the source, so Options still points at the
      // source's operators until UpdateOptionsList is called on the clone.
      ConclusionTemplateEntry Cloned = (ConclusionTemplateEntry) this.MemberwiseClone();
      Cloned.Operators = new List<ConclusionTemplateOperator>();
      // Operators are deep-cloned so that editing the clone's state or text never changes the
      // stored template.
      foreach (var o in this.Operators) Cloned.Operators.Add(o.Clone() as ConclusionTemplateOperator);

      return Cloned;
    }
  }
}
