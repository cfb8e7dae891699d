/*
 * Event data for instance startup: the command line and a title, which defaults to an empty
 * string.
 */
using System;

namespace Ralvidor.CommonData
{
    public class InitInstanceEventArgs : System.EventArgs
    {
        public InitInstanceEventArgs(String CommandLine, String Title = "") : base()
        {
            this.CommandLine = CommandLine;
            this.Title = Title;
        }

        public string CommandLine;
        public string Title;
    }
}
