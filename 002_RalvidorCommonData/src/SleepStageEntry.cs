/*
 * Describes one sleep stage for XML storage: ID, level, colour, thumbnail name, long and short
 * names, and the command that selects it. Fields marked XmlIgnore are exposed through string
 * attribute properties instead. XmlSerializer therefore goes through _ID, _Color and
 * CommandIDIndex, which convert on every get and set, while SpriteIndex stays runtime-only. Clone
 * gives each copy its own ColorStorage.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Elegant.Ui;

namespace Ralvidor.CommonData
{
    [Serializable]
    public class SleepStageEntry : ICloneable
    {
        [XmlIgnore]
        public int ID;

        [XmlAttribute(AttributeName="ID")]
        public String _ID
        {
            get { return CommonProc.DWORDToStr((uint)ID, 16); }
            set { ID = (int)CommonProc.StrToDWORD(value, 16); }
        }
        
        [XmlAttribute(AttributeName="Level")]
        public Byte Level;

        [XmlIgnore]
        public ColorStorage Color;


        [XmlAttribute(AttributeName = "Color")]
        public string _Color
        {
            get {
                // A null Color yields a null attribute, which XmlSerializer leaves out of the
                // output.
                if (Color == null) return null;
                return CommonProc.DWORDToStr(Color.ToUint(), 16); 
            }
            // Creates the ColorStorage on first use, so each entry read with a Color attribute
            // ends up with a colour. A null string sets a fixed fallback value rather than leaving
            // the colour unset.
            set { if(Color == null)
                    Color = new ColorStorage();
                if (value != null)
                {
                    Color.Set(CommonProc.StrToDWORD(value, 16));
                }
                else
                    Color.Set(0xFF808080);
            
            }
        }

        /// <summary>
        /// Holds -1 until assigned; XmlIgnore keeps it out of the XML, so deserialized entries also
        /// start at -1.
        /// </summary>
        [XmlIgnore]
        /// <summary>
        /// Индекс в "книге". По нему определяют  спрайт
        /// </summary>
        public Int32 SpriteIndex = -1;

        [XmlAttribute(AttributeName = "Thumb")]
        public String ThumbnailNameID;

        [XmlAttribute(AttributeName = "LName")]
        public String IdentificationNameLong;
        
        [XmlAttribute(AttributeName = "SName")]
        public String IdentificationNameShort;

        [XmlIgnore]
        public LibraryCommandID CommandID;
        
        [XmlAttribute(AttributeName = "ShortCutIndex")]
        public String CommandIDIndex
        {
            // Maps the ten SelectSleepStage commands to their digit, with SelectSleepStage0 giving
            // "0". Any other command returns null, so the attribute is omitted.
            get
            { switch (CommandID)
                {case LibraryCommandID.SelectSleepStage1:
                        return "1";
                     case LibraryCommandID.SelectSleepStage2:
                        return "2";
                     case LibraryCommandID.SelectSleepStage3:
                        return "3";
                     case LibraryCommandID.SelectSleepStage4:
                        return "4";
                     case LibraryCommandID.SelectSleepStage5:
                        return "5";
                     case LibraryCommandID.SelectSleepStage6:
                        return "6";
                     case LibraryCommandID.SelectSleepStage7:
                        return "7";
                     case LibraryCommandID.SelectSleepStage8:
                        return "8";
                     case LibraryCommandID.SelectSleepStage9:
                        return "9";
                     case LibraryCommandID.SelectSleepStage0:
                        return "0";
                }
                return null;
            }
            // Only the strings "0" to "9" change CommandID. Any other text, or null, which a
            // string switch matches against no case, leaves the current command in place.
            set
            { switch(value)
                {case "1":
                        CommandID =  LibraryCommandID.SelectSleepStage1;
                    break;
                case "2":
                        CommandID =   LibraryCommandID.SelectSleepStage2;
                    break;
                 case "3":
                        CommandID =   LibraryCommandID.SelectSleepStage3;
                    break;
                 case "4":
                        CommandID =   LibraryCommandID.SelectSleepStage4;
                    break;
                 case "5":
                        CommandID =   LibraryCommandID.SelectSleepStage5;
                    break;
                 case "6":
                        CommandID =   LibraryCommandID.SelectSleepStage6;
                    break;
                 case "7":
                        CommandID =   LibraryCommandID.SelectSleepStage7;
                    break;
                 case "8":
                        CommandID =   LibraryCommandID.SelectSleepStage8;
                    break;
                 case "9":
                        CommandID =   LibraryCommandID.SelectSleepStage9;
                    break;
                 case "0":
                        CommandID =   LibraryCommandID.SelectSleepStage0;
                    break;

                }
            }
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. It leaves Color null until
        /// the Color attribute is read.
        /// </summary>
        public SleepStageEntry()
        {
            
        }

        public SleepStageEntry(Int32 ID, Byte Level, System.Drawing.Color color, String ThumbnailNameID, String NameLong, String NameShort)
        {
            this.ID = ID;
            this.Level = Level;
            this.ThumbnailNameID = ThumbnailNameID;
            this.IdentificationNameLong = NameLong;
            this.IdentificationNameShort = NameShort;
            this.Color = new ColorStorage();
            this.Color.Set(color);
        }
        /// <summary>
        /// Starts with empty names, level 0 and a new ColorStorage, so ToString and Clone can use
        /// Color at once.
        /// </summary>
        public SleepStageEntry(Int32 ID)
        {
            this.ID = ID;
            this.Level = 0;
            this.ThumbnailNameID = "";
            this.IdentificationNameLong = "";
            this.IdentificationNameShort = "";
            this.Color = new ColorStorage();
        }

        /// <summary>
        /// Prints ID, level and colour separated by spaces. Color must be non-null, which an entry
        /// deserialized without a Color attribute does not satisfy.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ID);
            sb.Append(" ");
            sb.Append(Level);
            sb.Append(" ");
            sb.Append(Color.ToString());
            return sb.ToString();
        }


        /// <summary>
        /// Makes a memberwise copy, then gives it a separate ColorStorage so recolouring the clone
        /// leaves the original alone; the strings are shared. Color must be non-null here too.
        /// </summary>
        public object Clone()
        {
            SleepStageEntry e = this.MemberwiseClone() as SleepStageEntry;
            e.Color = this.Color.Clone() as ColorStorage;
            return e;
        }
    }

}
