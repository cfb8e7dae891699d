/*
 * Event data for driving a progress meter: a command, a 64-bit value and a text, which the
 * constructor stores as given.
 */
using System;

namespace Ralvidor.CommonData
{
    public class ProgressMeterCommandEventArgs : System.EventArgs
    {
        public ProgressMeterCommandEventArgs(ProgressMeterCommand Command, Int64 Value, String Text) : base()
        {
            this.Command = Command;
            this.Value = Value;
            this.Text = Text;
        }

        public ProgressMeterCommand Command;
        public Int64 Value;
        public String Text;
    }
}
