/*
 * Event data carrying three separate update modes, for the plot view, the dashboard and the
 * derivations, so that one notification tells each receiver how to refresh.
 */
using System;

namespace Ralvidor.CommonData
{
    public class ComplexUpdateEventArgs : System.EventArgs
    {
        public ComplexUpdateEventArgs(PlotViewUpdateMode PlotViewUpdateMode,
            DashboardUpdateMode DashboardUpdateMode,
            DerivationsUpdateMode DerivationsUpdateMode )
        {
            this.PlotViewUpdateMode = PlotViewUpdateMode;
            this.DashboardUpdateMode = DashboardUpdateMode;
            this.DerivationsUpdateMode = DerivationsUpdateMode;
        }

        public PlotViewUpdateMode PlotViewUpdateMode;
        public DashboardUpdateMode DashboardUpdateMode;
        public DerivationsUpdateMode DerivationsUpdateMode;
    }
}
