namespace Ralvidor.CommonData
{
    /// <summary>
    /// Тип окна ЭЭГ
    /// </summary>
    public enum ProcessingWindowType : int
    {
        Spectrum = 0,
        Indices = 1,
        Mapping = 2,
        Measurement = 3,
        /// <summary>
        /// Stored as an int, so existing numbers must not change.
        /// </summary>
        None = 9
    }
}
