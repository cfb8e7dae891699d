/*
 * Holds the serializable data of scenario and stimulation programs, plus keyboard shortcut values,
 * a month-name helper and a square byte mask containing a filled disk. ScenarioProgram keeps an
 * ordered entry list and a cursor: CurrentEntry starts at the first enabled entry, and NextEntry
 * walks forward by list position until it returns null. StimProgram instead picks its first
 * enabled entry as DefaultEntry, but only when ValidateParameters runs. Both program types
 * validate by clamping each entry's Duration, and clone by copying the entry list one entry at a
 * time.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Linq;
using System.Xml;
using System.Threading;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
  [Serializable()]
  public class ScenarioProgram : LibraryItem
  {
    /// <summary>
    /// Код программы
    /// </summary>
    [XmlAttribute(AttributeName = "ProgCode")]
    public string ProgramCode
    {
      get
      {
        // The XML attribute carries ProgramType as text, since ProgramType itself is XmlIgnore;
        // both directions go through CommonProc with the argument 16u.
        return CommonProc.DWORDToStr((uint)ProgramType, 16u);
      }
      set
      {
        ProgramType = (CommonData.ScenarioProgramType)CommonProc.StrToDWORD(value, 16u);
      }
    }

    /// <summary>
    /// Тип программы
    /// </summary>
    [XmlIgnore]
    public ScenarioProgramType ProgramType = ScenarioProgramType.Standard;

    /// <summary>
    /// Порядковые номера, на которых есть альтернативные входы
    /// </summary>
    [XmlAttribute(AttributeName = "AlternateInputParams")]
    public int AlternateInputPamameters;

    /// <summary>
    /// Записи
    /// </summary>
    public List<ScenarioProgramEntry> Entries = new List<ScenarioProgramEntry>();

    private ScenarioProgramEntry currentEntry = null;

    /// <summary>
    /// Текущая запись, по умолчанию равна первой включенной записи
    /// </summary>
    [XmlIgnore]
    public ScenarioProgramEntry CurrentEntry
    {
      get
      {
        // When the list is empty or no entry is enabled, the cache stays null and the search
        // reruns on every read. Assigning null, as NextEntry does at the end, makes the next read
        // fall back to the first enabled entry again.
        if (currentEntry == null)
        {
          currentEntry = Entries.FirstOrDefault(entry => entry.Enabled);
        }

        return currentEntry;
      }

      set
      {
        currentEntry = value;
      }
    }


    /// <summary>
    /// Флаг, что программа находится в альтернативном режиме
    /// </summary>
    [XmlIgnore]
    public bool IsAlternate
    {
      get
      {
        return (Parameters.ServiceID != ManualScenarioName) &&
          (AlternateInputPamameters > 0);
      }
    }

    public const string ManualScenarioName = "MANUAL";

    public ScenarioProgram()
      : base()
    {

    }

    /// <summary>
    /// Показать следующую запись
    /// </summary>
    /// <returns>Новая текущая запись или null, если завершили</returns>
    public ScenarioProgramEntry NextEntry()
    {
      ScenarioProgramEntry newCurrentEntry = null;

      //если не последняя запись, то переходим на следующую запись
      int currentIndex = Entries.IndexOf(CurrentEntry);
      // Advancing is by list position and does not skip disabled entries. With three entries and
      // the current one at index 1, the result is index 2; from index 2 it returns null. If
      // CurrentEntry is null while entries exist, IndexOf gives -1 and the walk starts at index 0.
      // With an empty list, -1 < -1 is false and null is returned.
      if (currentIndex < (this.Entries.Count - 1))
      {
        currentIndex++;
        newCurrentEntry = this.Entries[currentIndex];
      }

      this.CurrentEntry = newCurrentEntry;
      return newCurrentEntry;
    }

    public override void ValidateParameters()
    {
      base.ValidateParameters();

      Entries.ForEach(entry => entry.Validate());
    }

    public override object Clone()
    {
      // MemberwiseClone shares references, so Parameters and Entries are replaced with copies.
      // Each entry is only memberwise-copied, so an entry's Template object stays shared between
      // the original and the clone.
      ScenarioProgram clone = (ScenarioProgram)MemberwiseClone();
		clone.Parameters = (LibraryItemParameters)this.Parameters.Clone();

      clone.Entries = new List<ScenarioProgramEntry>();
      foreach (var entry in this.Entries)
      {
        clone.Entries.Add(entry.Clone() as ScenarioProgramEntry);
      }

      return clone;
    }
  }

  public class ScenarioEntryCommand
  {
    public const string FlashStim = "FlashStim";
    public const string Probe = "Probe";
    public const string BFB = "BFB";
  }

  public class ScenarioProgramEntry : ICloneable
  {
    [XmlAttribute(AttributeName = "Duration")]
    public int Duration;

    public string Name = string.Empty;

    public string Command = string.Empty;

	  public string CommandParam = string.Empty;

    public string Description = string.Empty;

    public const int DurationMax = 3600;
    public const int DurationMin = 0;

    [XmlIgnore]
    public int Index;

    [XmlAttribute(AttributeName = "Enabled")]
    public bool Enabled = true;

    [XmlAttribute(AttributeName = "Action")]
    public ScenarionAction ScAction;

    [XmlIgnore]
    public double SuccessSuccessPercent = -1;

    public OccurrenceTemplate Template = new OccurrenceTemplate();

    [XmlAttribute(AttributeName = "Record")]
    public bool Record = true;

    [XmlAttribute(AttributeName = "Beep")]
    public bool BeepOnEnd;

    [XmlIgnore]
    public ScenarionEntryState State;

    [XmlIgnore]
    public int Progress = -1;

    [XmlIgnore]
    public long ellapsedMilliseconds = -1L;

    public virtual void Validate()
    {
      // Clamps Duration into 0..DurationMax, so -5 becomes 0 and 5000 becomes 3600.
      if (Duration < 0)
      {
        Duration = 0;
      }

      if (Duration > DurationMax)
      {
        Duration = DurationMax;
      }
    }

    public virtual object Clone()
    {
      object clone = MemberwiseClone();
      return clone;
    }

    public string GetDisplayedText()
    {
      string displayedText = Name;
      string timeString = CommonProc.ShowSimpleTime(CommonProc.FloorDown(Duration), false);

      // A negative percentage, including the default -1, omits the percent part. The format
      // strings start at {1}, so Index is passed but never printed.
      if (SuccessSuccessPercent >= 0)
      {
        string bfbPreport = CommonProc.ShowBFBEdgePercent(SuccessSuccessPercent, true);
        displayedText = String.Format("{1} ({2}, {3})", Index, Name, timeString, bfbPreport);
      }
      else
      {
        displayedText = String.Format("{1} ({2})", Index, Name, timeString);
      }

      return displayedText;
    }

  }

  /// <summary>
  /// The string form is three '0'/'1' characters for shift, ctrl and alt, followed by the decimal
  /// key code. Shift+ctrl with key code 65 gives "11065", which the string constructor parses back
  /// to an equal value.
  /// </summary>
  public struct ShortCutStruct
  {
    public bool shift;
    public bool ctrl;
    public bool alt;
    public int keyCode;

    public ShortCutStruct(KeyEventArgs e)
    {
      this.keyCode = e.KeyValue;
      this.shift = e.Shift;
      this.ctrl = e.Control;
      this.alt = e.Alt;
    }

    public ShortCutStruct(int keyCode, bool shift, bool ctrl, bool alt)
    {
      this.keyCode = keyCode;
      this.shift = shift;
      this.ctrl = ctrl;
      this.alt = alt;
    }

    public ShortCutStruct(Win32API.Win32.VK key, bool shift, bool ctrl, bool alt)
    {
      this.keyCode = (int)key;
      this.shift = shift;
      this.ctrl = ctrl;
      this.alt = alt;
    }

    public ShortCutStruct(Win32API.Win32.VK key)
    {
      this.keyCode = (int)key;
      this.shift = false;
      this.ctrl = false;
      this.alt = false;
    }

    public ShortCutStruct(string s)
    {
      // The input needs at least three characters or ToCharArray throws. Any character other than
      // '1' reads as false, and a key code that fails to parse leaves keyCode at 0.
      char[] symbs = s.ToCharArray(0, 3);
      shift = symbs[0] == '1';
      ctrl = symbs[1] == '1';
      alt = symbs[2] == '1';
      Int32.TryParse(s.Substring(3), out keyCode);
    }


    public bool IsDefined()
    {
      // ToString returns null when keyCode is 0 or negative, and a positive code never yields
      // "0000", so this is true exactly when keyCode is above zero.
      string text = this.ToString();
      return (text != null) && (text != "0000");
    }



    //Для сравнения

    public override bool Equals(object o)
    {
      // The unboxing cast throws for null or for any object that is not a ShortCutStruct, rather
      // than returning false.
      return this == (ShortCutStruct)o;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public static bool operator ==(ShortCutStruct x, ShortCutStruct y)
    {
      return ((x.keyCode == y.keyCode) && (x.shift == y.shift) && (x.ctrl == y.ctrl) && (x.alt == y.alt));
    }

    public static bool operator !=(ShortCutStruct x, ShortCutStruct y)
    {
      return ((x.keyCode != y.keyCode) || (x.shift != y.shift) || (x.ctrl != y.ctrl) || (x.alt != y.alt));
    }



    //Для печати
    public override string ToString()
    {
      if (keyCode <= 0)
      {
        return null;
      }
      else
      {
        return string.Format("{0}{1}{2}{3}", (shift ? "1" : "0"), (ctrl ? "1" : "0"), (alt ? "1" : "0"), keyCode.ToString());
      }
    }
  }

  /// <summary>
  /// Entries lists both FlashStimProgramEntry and AudioStimProgramEntry as array item types, so
  /// XmlSerializer can write and read either subclass in one list.
  /// </summary>
  [Serializable()]
  public class StimProgram : LibraryItem
  {
    /// <summary>
    /// Записи
    /// </summary>
    [XmlArrayItem(typeof(FlashStimProgramEntry))]
    [XmlArrayItem(typeof(AudioStimProgramEntry))]
    public List<StimProgramEntry> Entries = new List<StimProgramEntry>();

    [XmlAttribute(AttributeName = "Loop")]
    public bool Loop;

    [XmlIgnore]
    public StimProgramEntry DefaultEntry;

    public StimProgram()
      : base()
    {
    }

    public override void ValidateParameters()
    {
      base.ValidateParameters();

      // DefaultEntry is set only here. It becomes the first enabled entry after all entries are
      // clamped, or stays null when none is enabled, so it reflects the list as of the last
      // validation.
      DefaultEntry = null;
      foreach (var entry in Entries)
      {
        entry.Validate();

        if (entry.Enabled)
        {
          if (DefaultEntry == null)
          {
            DefaultEntry = entry;
          }
        }
      }
    }

    public override object Clone()
    {
      StimProgram clone = (StimProgram)MemberwiseClone();
      clone.Parameters = (LibraryItemParameters)this.Parameters.Clone();

      clone.Entries = new List<StimProgramEntry>();
      foreach (var entry in this.Entries)
      {
        clone.Entries.Add((StimProgramEntry)entry.Clone());
      }

      return clone;
    }
  }


  public class StimProgramEntry : ICloneable
  {
    [XmlAttribute(AttributeName = "Enabled")]
    public bool Enabled = true;

    [XmlAttribute(AttributeName = "Duration")]
    public int Duration;

    public const int DurationMax = 3600;
    public const int DurationMin = 0;

    /// <summary>
    /// Base entries have no adjustable factor: the value reads as 0 with a 0..0 range, and assigned
    /// values are discarded.
    /// </summary>
    [XmlIgnore]
    public virtual int FactorValue
    {
      get { return 0; }
      set { return; }
    }

    [XmlIgnore]
    public virtual int FactorValueMin
    {
      get { return 0; }
    }

    [XmlIgnore]
    public virtual int FactorValueMax
    {
      get { return 0; }
    }

    public virtual void Validate()
    {
      if (Duration < 0)
      {
        Duration = 0;
      }

      if (Duration > DurationMax)
      {
        Duration = DurationMax;
      }
    }

    public virtual object Clone()
    {
      object clone = MemberwiseClone();
      return clone;
    }
  }

  public class Localizations
  {

    public static string GetMonth(int monthNumber, System.Globalization.CultureInfo cultureInfo)
    {
      // Numbers outside 1..12 give an empty string; valid ones index the zero-based MonthNames
      // array, so 1 maps to element 0.
      if ((monthNumber > 12)|| (monthNumber < 1))
      {
        return "";
      }
      else
      {
        // The culture is looked up again by name through GetCultureInfo, which returns a cached
        // read-only instance, so changes made on the passed object are not used.
        return System.Globalization.DateTimeFormatInfo.GetInstance(System.Globalization.CultureInfo.GetCultureInfo(cultureInfo.Name)).MonthNames[monthNumber - 1];
      }
    }

    public static string GetLocalizedDate()
    {
      return Localizations.GetMonth(7, System.Threading.Thread.CurrentThread.CurrentCulture) + " " + "2025";
    }
  }

  /// <summary>
  /// A square size-by-size byte grid stored row-major, where cells inside a disk are 1 and all
  /// others are 0.
  /// </summary>
  public class MapMask : ICloneable
  {
    int size;
    int MaskDataSize;
    public byte[] Data;

    public MapMask()
    {
    }

    public MapMask(int Size)
    {
      this.Size = Size;
    }

    public int Size
    {
      get { return size; }
      set
      {
        size = value;
        // Every assignment discards the old Data and rebuilds the mask. The parameterless
        // constructor leaves Data null until Size is set.
        CreateMask();
      }
    }

    void CreateMask()
    {
      MaskDataSize = size * size;
      Data = new byte[MaskDataSize];
      // The disk is centred at size/2 with radius size/2 - 2; sizes of 3 and below produce an
      // all-zero grid.
      int iXY = size / 2;
      if (size > 3)
      {
        Circle(iXY, iXY, iXY - 2);
      }
    }

    /// <summary>
    /// Starts at (iX 0, iY r) with error term d and fills a span from x-iX to x+iX on two rows
    /// mirrored about the centre and shifted one row outward (y+iY+1 and y-iY-1), stopping once iY
    /// drops below zero. For size 8 (centre 4, radius 2), row 4 and rows 3 and 5 span columns 1..7,
    /// rows 2 and 6 span 2..6, rows 1 and 7 span 3..5, and row 0 and column 0 stay 0.
    /// </summary>
    void Circle(int x, int y, int r)
    {
      int iX, iY;
      int c = 0;

      iX = 0;
      iY = r;
      int d = (2 * (1 - r));

      while (true)
      {
        int wasChanged;
        int rowBase1 = (y + iY + 1) * size;
        int rowBase2 = (y - iY - 1) * size;

        for (int i = (x - iX); i <= x + iX; i++)
        {
          Data[i + rowBase1] = 1;
          Data[i + rowBase2] = 1;
        }

        wasChanged = 0;
        if (iY < c)
        {
          break;
        }

        if (d < 0)
        {
          if (((2 * (d + iY)) - 1) <= 0)
          {
            iX = iX + 1;
            d = d + ((2 * (iX)) + 1);
            wasChanged = 1;
          }
        }
        else
        {
          if (d > 0)
          {
            if (((2 * (d - iX)) - 1) > 0)
            {
              iY = iY - 1;
              d = d + (1 - (2 * (iY)));
              wasChanged = 1;
            }
          }
        }

        if (wasChanged == 0)
        {
          iX = iX + 1;
          iY = iY - 1;
          d = d + (2 * (iX - iY - 1));
        }
      }
    }

    public override string ToString()
    {
      StringBuilder result = new StringBuilder();

      for (int i = 0; i < this.Size; i++)
      {
        for (int j = 0; j < this.Size; j++)
        {
          result.Append(this.Data[i * this.Size + j] + " \t");
        }

        result.AppendLine("");
      }

      return result.ToString();
    }

    #region ICloneable Members

    public object Clone()
    {
      // This is a shallow copy: the clone shares the same Data array, so editing one mask's cells
      // changes the other.
      return MemberwiseClone();
    }

    #endregion
  }
}
