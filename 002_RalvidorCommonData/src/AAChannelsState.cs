namespace Ralvidor.CommonData
{
    /// <summary>
    /// Values are stored as ints; keep existing numbers stable.
    /// </summary>
    public enum AAChannelsState : int
    {
        Joined = 0,
        Separated = 1,
        Splet = 2,

        /// <summary>
        /// The ear channels joined into one reference, and split into two averaged ones.
        /// </summary>
        Unified = Joined,
        DoubleAverage = Splet,
    }
}
