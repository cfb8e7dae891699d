using System;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Аргументы для события трансляции позиции с точностью до миллисекунды.
    /// </summary>
    public class BroadcastEventArgsEx : System.EventArgs
    {
        /// <summary>
        /// The dummy argument is ignored; it only tells this overload apart from the others.
        /// </summary>
        public BroadcastEventArgsEx(long MillisecondOffset, long MillisecondExact, BroadcastMode Mode, int dummy) : base()
        {
            this.MillisecondOffset = MillisecondOffset;
            this.MillisecondExact = MillisecondExact;
            this.Mode = Mode;
        }

        /// <summary>
        /// Сдвиг. 0 - ничего не происходит. -1 на предыдущий отсчет / интервал. 1 - на следующий.
        /// </summary>
        public long MillisecondOffset;

        /// <summary>
        /// Точное время в миллисекундах для сдвига по месту.
        /// При помощи него делается перемотка по кнопке time.
        /// При этом один выход может перемотать на выход в медиасерии.
        /// Либо на полусекунду с выходом таймера (для сигналов) или абс интервала (для матриц)
        /// </summary>
        public long MillisecondExact;

        /// <summary>
        /// Смысл передвигать по ориентации сигнал-матрица или по таймеру.
        /// </summary>
        public BroadcastMode Mode;
    }
}
