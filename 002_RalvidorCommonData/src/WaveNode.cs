/*
 * A drawing point holding a tick, its value and the neighbouring values.
 */
namespace Ralvidor.CommonData
{
    /// <summary>
    /// Используется при отрисовке TrendersControl
    /// </summary>
    public class WaveNode
    {
        public long Tick;
        public double Value;
        public double PrevValue;
        public double NextValue;

        public WaveNode()
        {
            this.Tick = 0;
            this.Value = 0;
            this.PrevValue = 0;
            this.NextValue = 0;
        }
        public WaveNode(long Tick, double Value)
        {
            this.Tick = Tick;
            this.Value = Value;
            this.PrevValue = 0;
            this.NextValue = 0;
        }

        public static WaveNode Empty { get { return new WaveNode(0, 0); } }
        /// <summary>
        /// Empty means tick and value are both zero, whatever the neighbour values are, so a real
        /// point at tick 0 with value 0 also counts as empty.
        /// </summary>
        public bool IsEmpty { get { return Tick == 0 && Value == 0; } }

        public override string ToString() { return "[" + Tick.ToString() + "] " + Value.ToString(); }
    }
}
