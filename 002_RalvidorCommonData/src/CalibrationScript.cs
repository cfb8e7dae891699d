/*
 * Holds a calibration script as an ordered list of commands, each with an enabled flag, a command
 * ID, two texts, a value and a time interval, and deep-copies the list on Clone.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    
    [XmlType("Command")]
    public class CalibrationScriptCommand : ICloneable
    {
        [XmlAttribute(AttributeName = "Enabled")]
        public int EnabledState;

        /// <summary>
        /// The enum is stored as a plain int. An int read back is cast without a check, so unknown
        /// numbers become undefined ScriptCommandID values.
        /// </summary>
        [XmlAttribute(AttributeName = "Command")]
        public int _CommandID
        {
            get { return (int) CommandID; }
            set { CommandID = (ScriptCommandID)value; }
        }

        [XmlIgnore]
        public ScriptCommandID CommandID;

        [XmlAttribute(AttributeName = "Text")]
        public string Text;

        [XmlAttribute(AttributeName = "Message")]
        public string TextMessage;

        [XmlAttribute(AttributeName = "Value")]
        public int Value;

        [XmlAttribute(AttributeName = "Time")]
        public int Interval;

        public CalibrationScriptCommand() { }

        /// <summary>
        /// Commands built here are enabled by default, while the parameterless constructor used
        /// when reading leaves EnabledState at 0.
        /// </summary>
        public CalibrationScriptCommand(ScriptCommandID CommandID, int EnabledState = 1, string Text = null, string TextMessage = null, int Interval = 0, int Value = 0)
        {
            this.CommandID = CommandID;
            this.EnabledState = EnabledState;
            this.Text = Text;
            this.TextMessage = TextMessage;
            this.Interval = Interval;
            this.Value = Value;
        }

        #region ICloneable Members
        /// <summary>
        /// Every field is a value or a string, so the member-wise copy shares nothing that can
        /// change.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }

    [XmlType("Script")]
    public class CalibrationScript : LibraryItem, ICloneable
    {
        [XmlElement(ElementName = "Command")]
        public List<CalibrationScriptCommand> CommandList;

        public CalibrationScript() { }

        public void SetDefaults()
        {

        }

        /// <summary>
        /// Each command is cloned into a new list, so the copy's list can be edited on its own; a
        /// null list stays null.
        /// </summary>
        public override object Clone()
        {
            CalibrationScript obj = base.Clone() as CalibrationScript;
            if (CommandList != null)
            {
                obj.CommandList = new List<CalibrationScriptCommand>();
                foreach (var t in CommandList)
                {
                    obj.CommandList.Add(t.Clone() as CalibrationScriptCommand);
                }
            }
            else
                obj.CommandList = null;
            return obj;
        }
    }
}
