/*
 * Carries the session, the panel types and two flags for an info-panel update, all set once by the
 * constructor.
 */
using System;

namespace Ralvidor.CommonData
{
    public class InfoPanelUpdateEventArgs : System.EventArgs
    {
        public InfoPanelType PanelTypes;
        public string SessionID;
        public bool UpdateStatesEnabled;
        public bool Forced;
        public InfoPanelUpdateEventArgs(string SessionID, InfoPanelType PanelTypes, bool UpdateStatesEnabled, bool Forced)
        {
            this.SessionID = SessionID;
            this.PanelTypes = PanelTypes;
            this.UpdateStatesEnabled = UpdateStatesEnabled;
            this.Forced = Forced;
        }
    }
}
