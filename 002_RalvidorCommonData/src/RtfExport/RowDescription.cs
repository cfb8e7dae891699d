/*
 * Plain settings for a table row: first-column alignment, shading and width, row shading, four
 * border widths that start at 10, and text alignment.
 */
namespace Ralvidor.CommonData.RtfExport
{
    public class RowDescription
    {
        public TextAlign FirstColTextAlign = RtfExport.TextAlign.Center;
        public int FirstColShading;
        public int FirstColWidth;
        public int Shading;
        public int BorderWidthLeft = 10;
        public int BorderWidthRight = 10;
        public int BorderWidthTop = 10;
        public int BorderWidthBottom = 10;
        public TextAlign TextAlign = RtfExport.TextAlign.Left;
    }
}
