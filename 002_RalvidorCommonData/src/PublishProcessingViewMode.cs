/*
 * Pairs a global processing view mode with a sub-view mode and an integer parameter; the
 * constructor sets Parameters to 0.
 */
namespace Ralvidor.CommonData
{
    public struct PublishProcessingViewMode
    {
        public GlobalProcessingViewMode GlobalViewMode;
        public GlobalSubViewMode SubViewMode;
        public int Parameters;

        public PublishProcessingViewMode(GlobalProcessingViewMode GlobalViewMode, GlobalSubViewMode SubViewMode)
        {
            this.GlobalViewMode = GlobalViewMode;
            this.SubViewMode = SubViewMode;
            this.Parameters = 0;
        }
    }
}
