/*
 * Index of the row or column an entry applies to; -1 marks a fallback entry for any index.
 */
using System;

namespace Ralvidor.CommonData.RtfExport
{
    public class LineLayout
    {
        public int Index;

        public LineLayout()
        {
            Index = -1;
        }

        public LineLayout(int Index)
        {
            this.Index = Index;
        }
    }
}
