namespace LogNut
{
    /// <summary>
    /// The level of a log record.
    /// </summary>
    public enum LogRecordLevel
    {
        Info,
        Debug,
        Warn,
        Error,
        Fatal
    }
}
