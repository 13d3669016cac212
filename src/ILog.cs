namespace LogNut
{
    /// <summary>
    /// The type of a logger.
    /// </summary>
    public interface ILog
    {
    }
}
