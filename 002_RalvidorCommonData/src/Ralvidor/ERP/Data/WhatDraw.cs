namespace Ralvidor.ERP.Data
{
    // рамка цвета фона
    public enum WhatDraw
    {
        /// <summary>
        /// Zero is the default, so an unset value is read as Black.
        /// </summary>
        Black = 0,
        White = 1,
    }
}
