namespace LogNut
{
    /// <summary>
    /// How the log file is rolled over.
    /// </summary>
    public enum RollingMode
    {
        Once,
        Size,
        Date,
        Composite,
        Roll
    }
}
