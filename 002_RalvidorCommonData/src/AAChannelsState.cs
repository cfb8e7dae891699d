namespace Ralvidor.CommonData
{
    /// <summary>
    /// Values are stored as ints; keep existing numbers stable.
    /// </summary>
    public enum AAChannelsState : int
    {
        Joined = 0,
        Separated = 1,
        Splet = 2
    }
}
