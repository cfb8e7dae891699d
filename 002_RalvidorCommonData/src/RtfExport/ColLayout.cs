/*
 * Column entry for a table layout, selected by the Index inherited from LineLayout; width defaults
 * to 1000, side borders to 10.
 */
using System;

namespace Ralvidor.CommonData.RtfExport
{
    public class ColLayout : LineLayout
    {
        public int Width = 1000;
        public int LeftBorderWidth = 10;
        public int RightBorderWidth = 10;

        public TextAlign TextAlign;
        public int Shading;

        public ColLayout() : base()
        {
        }

        public ColLayout(int Index)
            : base(Index)
        {
        }
    }
}
