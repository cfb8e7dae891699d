/*
 * Row entry for a table layout, selected by its inherited Index; both constructors set BackColor
 * to Transparent, so an unset background is transparent rather than an empty Color.
 */
using System;
using System.Drawing;

namespace Ralvidor.CommonData.RtfExport
{
    public class RowLayout : LineLayout
    {
        public int TopBorderWidth = 10;
        public int BottomBorderWidth = 10;
        public int Shading;
        public Color BackColor;
        public TextAlign TextAlign;
        public bool SingleCol;

        public RowLayout()
            : base()
        {
            BackColor = Color.Transparent;
        }

        public RowLayout(int Index)
            : base(Index)
        {
            BackColor = Color.Transparent;
        }

    }
}
