using CsLib;

namespace LogNut
	{
  /// <summary>
  /// A request carrying a single log record, together with the logger that asks for it to be sent.
  /// </summary>
  public class LogSendRequest
    {
    /// <summary>
    /// Both references are stored as given, and neither is checked for null.
    /// </summary>
    public LogSendRequest(Logger requestingLogger, LogRecord logRecord)
      {
      Record = logRecord;
      RequestingLogger = requestingLogger;
      }

    public LogRecord Record { get; set; }
    public Logger RequestingLogger { get; set; }
    }
  }
