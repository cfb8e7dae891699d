namespace Ralvidor.CommonData
{
    /// <summary>
    /// Provide different type of loggers
    /// </summary>
    public enum EnumLoggerType
    {
        /// <summary>
        /// Config-loaded
        /// </summary>
        Config,

        /// <summary>
        /// Log in log file
        /// </summary>
        LogFile,

        /// <summary>
        /// Log in Window Event
        /// </summary>
        WindowsEvent,

        /// <summary>
        /// debug stdout
        /// </summary>
        Output
    }
}
