/*
 * Event data that pairs an occurrence operation code with the index of the object it applies to.
 */
using System;

namespace Ralvidor.CommonData
{
    public class OccurrenceOperationEventArgs : System.EventArgs
    {
        public OccurrenceOperationEventArgs(OccurrenceOperationCode Code, int ObjectIndex) : base()
        {
            this.Code = Code;
            this.ObjectIndex = ObjectIndex;
        }
        public OccurrenceOperationCode Code;

        public int ObjectIndex;
    }
}
