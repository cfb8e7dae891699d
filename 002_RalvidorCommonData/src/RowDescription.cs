/*
 * Plain layout record for a row: first-column shading and width, row shading, and four border
 * widths that default to 10.
 */
using Microsoft.Win32;

namespace Ralvidor.CommonData
{
    public class RowDescription
    {
        public int FirstColShading = 0;
        public int FirstColWidth = 0;
        public int Shading = 0;
        public int BorderWidthLeft = 10;
        public int BorderWidthRight = 10;
        public int BorderWidthTop = 10;
        public int BorderWidthBottom = 10;
    }
}
