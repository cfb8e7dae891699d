/*
 * Event data for a view operation, held in one ViewOperationParameters value. The first
 * constructor fills it field by field and stores Param2 in its Param member; the second takes it
 * whole.
 */
using System;

namespace Ralvidor.CommonData
{
    public class ViewOperationEventArgs : System.EventArgs
    {
        public ViewOperationEventArgs(ViewOperationEx Operation, Int64 Param1 = 0, Int64 Param2 = 0, bool UpdatesEnabled  = true) : base()
        {
            this.Parameters.Operation = Operation;
            this.Parameters.Param1 = Param1;
            this.Parameters.Param = Param2;
            this.Parameters.UpdatesEnabled = UpdatesEnabled;
        }

        public ViewOperationEventArgs(ViewOperationParameters Parameters) : base()
        {
            this.Parameters = Parameters;
        }

        public ViewOperationParameters Parameters;
    }
}
