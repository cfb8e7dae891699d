using System;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Оповещаемые инструменты добавят свих битмапы к передаваемому с сообщением
    /// и совместят слои в комбинированную матрицу.
    /// Оповещаемые инструменты могут пропустить свои слои и оставить битмап отправителя.
    /// Случай мест с переопределенным режимом переноса, например, элементы управления на экране, не умеет добавлять слои.
    /// Псевдокомментарии легко добавляются дополнительными слоями. 
    /// Оповещатели могут иметь разную скорость обновления, так как реагируют независимо. Синхронизируются редко.
    /// По окончании цикла рендера оповещатели оповешаются.
    /// </summary>
    public class TransferPictureEventArgs : EventArgs
    {
        /// <summary>
        /// Color is the background for the combined picture; Mode selects offscreen printing.
        /// </summary>
        public TransferPictureEventArgs(System.Drawing.Bitmap Bmp, uint Color, int Mode) : base()
        {
            this.Bmp = Bmp;
            this.Color = Color;
            this.Mode = Mode;
        }

        /// <summary>
        /// Defaults to an all-ones background colour and mode 0.
        /// </summary>
        public TransferPictureEventArgs(System.Drawing.Bitmap Bmp) : base()
        {
            this.Bmp = Bmp;
            this.Color = 0xffffffff;
            this.Mode = 0;
        }

        /// <summary>
        /// Bitmap to transfer
        /// </summary>
        public System.Drawing.Bitmap Bmp;

        /// <summary>
        /// Background color for combined matrix
        /// </summary>
        public uint Color;

        /// <summary>
        /// Mode for offscreen printing.
        /// </summary>
        public int Mode;

    }
}
