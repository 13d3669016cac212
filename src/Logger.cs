using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Windows;
using CsLib;

namespace LogNut {


  public class Logger : ILog {
    
    /// <summary>
    /// The source host defaults to this machine's name and can be overwritten through
    /// SourceHostName.
    /// </summary>
    internal Logger() {
      _name = LogManager.DefaultLoggerName;
      _sourceHostName = Environment.MachineName;
    }

    
    internal Logger(string name) {
      _name = name;
      _sourceHostName = Environment.MachineName;
    }


    protected string _name;
    public string Name { get { return _name; } }


    // You can set the Source Host Name, or it will default to the local hostname.
    private bool? _isAudioOutputEnabled;
    protected string _sourceHostName;
    public string SourceHostName { get { return _sourceHostName; } set { _sourceHostName = value; } }


    /// <summary>
    /// If Logger.Log method called, its level is LogRecordLevel.Info.
    /// </summary>
    public void Log(string message) {
      QueueOrSendToLog(LogRecordLevel.Info, message);
    }
    
    
    public void Log(string format, object arg0) {
      QueueOrSendToLog(LogRecordLevel.Info, string.Format(format, arg0));
    }


    public void Log(string format, object arg0, object arg1) {
      QueueOrSendToLog(LogRecordLevel.Info, string.Format(format, arg0, arg1));
    }


    /// <summary>
    /// Log the type of exception, the method name, and stack trace of the exception.
    /// This method is tagged as LogLevel.Error.
    /// </summary>
    /// <param name="someContextualInfor">In addition to the exception stuff, log something that
    /// adds context to the exception.  For example, this could be the name of the file causing
    /// the exception; or, in the case of a SQLException, you might want to log the SQL that
    /// caused the exception to be thrown.</param>
    /// <param name="x">The exception to be logged.  We log its data to the extent possible.</param>
    public void LogException(string someContextualInfor, Exception x) {
      // Only do this if logging errors has been turned on.
      if (_isErrorEnabled) {
        string exceptionTypeName = x.GetType().ToString();
        // Only a leading namespace is stripped. For example, "System.IO.FileNotFoundException"
        // becomes "FileNotFoundException" (10 characters for "System.IO."), and
        // "System.ArgumentException" becomes "ArgumentException" (7 characters for "System.").
        // Other namespaces are kept.
        if (exceptionTypeName.IndexOf("System.IO.") == 0) {
          exceptionTypeName = exceptionTypeName.Substring(10);
        } else if (exceptionTypeName.IndexOf("System.") == 0) {
          exceptionTypeName = exceptionTypeName.Substring(7);
        }
        // Cannot get line number, line position, file name -- the debugging information
        // may not be available for an exception.
        QueueOrSendToLog(LogRecordLevel.Error,
          exceptionTypeName + ": " + x.Message +
          ", " + someContextualInfor +
          ", " + x.StackTrace);
        exceptionTypeName = null;
      }
    }

    
    public void LogException(Exception x) {
      // Only do this if logging errors has been turned on.
      if (_isErrorEnabled) {
        string exceptionTypeName = x.GetType().ToString();
        // The same prefix stripping is used here: 10 characters for "System.IO." and 7 for
        // "System.".
        if (exceptionTypeName.IndexOf("System.IO.") == 0) {
          exceptionTypeName = exceptionTypeName.Substring(10);
        } else if (exceptionTypeName.IndexOf("System.") == 0) {
          exceptionTypeName = exceptionTypeName.Substring(7);
        }
        // Cannot get line number, line position, file name -- the debugging information
        // may not be available for an exception.
        QueueOrSendToLog(LogRecordLevel.Error,
          exceptionTypeName + ": " + x.Message + ", " + x.StackTrace);
        exceptionTypeName = null;
      }
    }


    /// <summary>
    /// Log a message at Info level. Includes the ToString method output of param <paramref name="aboutWhat"/>.
    /// </summary>
    /// <param name="aboutWhat"></param>
    public void Info(object aboutWhat) {
      
      // A null aboutWhat throws NullReferenceException when this level is enabled.
      if (_isInfoEnabled) {
        QueueOrSendToLog(LogRecordLevel.Info, aboutWhat.ToString());
      }
    }


    /// <summary>
    /// Log a message at Info level, and include the exception in the logged output.
    /// </summary>
    /// <param name="aboutWhat"></param>
    /// <param name="exception"></param>
    public void Info(object aboutWhat, Exception exception) {

      // Both aboutWhat and exception must be non-null. Only the exception's message is logged,
      // without its type or stack trace.
      if (_isInfoEnabled) {
        QueueOrSendToLog(LogRecordLevel.Info,
          aboutWhat.ToString() + ", " +
          "Exception: " + exception.Message);
      }
    }


    public void InfoFormat(string format, params object[] args) {
      if (_isInfoEnabled) {
        QueueOrSendToLog(LogRecordLevel.Info, string.Format(format, args));
      }
    }


    public void InfoFormat(string format, object arg0) {
      if (_isInfoEnabled) {
        QueueOrSendToLog(LogRecordLevel.Info, string.Format(format, arg0));
      }
    }


    public void InfoFormat(string format, object arg0, object arg1) {
      if (_isInfoEnabled) {
        QueueOrSendToLog(LogRecordLevel.Info, string.Format(format, arg0, arg1));
      }
    }


    public void Infoformat(string format, object arg0, object arg1, object arg2) {
      if (_isInfoEnabled) {
        QueueOrSendToLog(LogRecordLevel.Info, string.Format(format, arg0, arg1, arg2));
      }
    }


    /// <summary>
    /// Log a message at Warn level. Includes the ToString method output of param <paramref name="aboutWhat"/>.
    /// </summary>
    /// <param name="aboutWhat"></param>
    public void Warn(object aboutWhat) {
      if (_isWarnEnabled) {
        QueueOrSendToLog(LogRecordLevel.Warn, aboutWhat.ToString());
      }
    }


    /// <summary>
    /// Log a message at Warn level, and include the exception in the logged output.
    /// </summary>
    /// <param name="aboutWhat"></param>
    /// <param name="exception"></param>
    public void Warn(object aboutWhat, Exception exception) {
      // If warning enabled, pass aboutWhat to Logger.Warn.

      if (_isWarnEnabled) {
        QueueOrSendToLog(LogRecordLevel.Warn,
          aboutWhat.ToString() + ", " +
          "Exception: " + exception.Message);
      }
    }


    public void WarnFormat(string format, params object[] args) {
      if (_isWarnEnabled) {
        QueueOrSendToLog(LogRecordLevel.Warn, string.Format(format, args));
      }
    }


    public void WarnFormat(string format, object arg0) {
      if (_isWarnEnabled) {
        QueueOrSendToLog(LogRecordLevel.Warn, string.Format(format, arg0));
      }
    }


    public void WarnFormat(string format, object arg0, object arg1) {
      if (_isWarnEnabled) {
        QueueOrSendToLog(LogRecordLevel.Warn, string.Format(format, arg0, arg1));
      }
    }


    public void WarnFormat(string format, object arg0, object arg1, object arg2) {
      if (_isWarnEnabled) {
        QueueOrSendToLog(LogRecordLevel.Warn, string.Format(format, arg0, arg1, arg2));
      }
    }


    /// <summary>
    /// Log a message at Error level. Includes the ToString method output of param <paramref name="aboutWhat"/>.
    /// </summary>
    /// <param name="aboutWhat"></param>
    public void Error(object aboutWhat) {
      if (_isErrorEnabled) {
        QueueOrSendToLog(LogRecordLevel.Error, aboutWhat.ToString());
      }
    }


    /// <summary>
    /// Log a message at Error level, and include the exception in the logged output.
    /// </summary>
    /// <param name="aboutWhat"></param>
    /// <param name="exception"></param>
    public void Error(object aboutWhat, Exception exception) {
      if (_isErrorEnabled) {
        // Does the exception contain a XamlParseException???
        if (exception.GetType() == typeof(System.Windows.Markup.XamlParseException)) {
          QueueOrSendToLog(LogRecordLevel.Error,
            aboutWhat.ToString() + ", " +
            "XamlParseException, " +
            "InnerException: " + exception.InnerException);
        } else {
          QueueOrSendToLog(LogRecordLevel.Error,
            aboutWhat.ToString() + ", " +
            exception.GetType().ToString() + ": " + exception.Message);
        }
      }
    }


    public void ErrorFormat(string format, params object[] args) {
      if (_isErrorEnabled) {
        QueueOrSendToLog(LogRecordLevel.Error, string.Format(format, args));
      }
    }


    public void ErrorFormat(string format, object arg0) {
      if (_isErrorEnabled) {
        QueueOrSendToLog(LogRecordLevel.Error, string.Format(format, arg0));
      }
    }


    public void ErrorFormat(string format, object arg0, object arg1) {
      if (_isErrorEnabled) {
        QueueOrSendToLog(LogRecordLevel.Error, string.Format(format, arg0, arg1));
      }
    }


    public void ErrorFormat(string format, object arg0, object arg1, object arg2) {
      if (_isErrorEnabled) {
        QueueOrSendToLog(LogRecordLevel.Error, string.Format(format, arg0, arg1, arg2));
      }
    }


    /// <summary>
    /// Log a message at Fatal level. Includes the ToString method output of param <paramref name="aboutWhat"/>.
    /// </summary>
    /// <param name="aboutWhat"></param>
    public void Fatal(object aboutWhat) {
      if (_isFatalEnabled) {
        QueueOrSendToLog(LogRecordLevel.Fatal, aboutWhat.ToString());
      }
    }


    /// <summary>
    /// Log a message at Fatal level, and include the exception in the logged output.
    /// </summary>
    /// <param name="aboutWhat"></param>
    /// <param name="exception"></param>
    public void Fatal(object aboutWhat, Exception exception) {
      if (_isFatalEnabled) {
        QueueOrSendToLog(LogRecordLevel.Fatal,
          aboutWhat.ToString() + ", " +
          "Exception: " + exception.Message);
      }
    }


    public void FatalFormat(string format, params object[] args) {
      if (_isFatalEnabled) {
        QueueOrSendToLog(LogRecordLevel.Fatal, string.Format(format, args));
      }
    }


    public void FatalFormat(string format, object arg0) {
      if (_isFatalEnabled) {
        QueueOrSendToLog(LogRecordLevel.Fatal, string.Format(format, arg0));
      }
    }


    public void FatalFormat(string format, object arg0, object arg1) {
      if (_isFatalEnabled) {
        QueueOrSendToLog(LogRecordLevel.Fatal, string.Format(format, arg0, arg1));
      }
    }


    public void FatalFormat(string format, object arg0, object arg1, object arg2) {
      if (_isFatalEnabled) {
        QueueOrSendToLog(LogRecordLevel.Fatal, string.Format(format, arg0, arg1, arg2));
      }
    }


    /// <summary>
    /// Log a message at Debug level. Includes the ToString method output of param <paramref name="aboutWhat"/>.
    /// </summary>
    /// <param name="aboutWhat"></param>
    public void Debug(object aboutWhat) {
      if (_isDebugEnabled) {
        QueueOrSendToLog(LogRecordLevel.Debug, aboutWhat.ToString());
      }
    }


    /// <summary>
    /// Log a message at Debug level, and include the exception in the logged output.
    /// </summary>
    /// <param name="aboutWhat"></param>
    /// <param name="exception"></param>
    public void Debug(object aboutWhat, Exception exception) {
      // If debug enabled, pass aboutWhat to Logger.Debug.
      if (_isDebugEnabled) {
        QueueOrSendToLog(LogRecordLevel.Debug,
          aboutWhat.ToString() + ", " +
          "Exception: " + exception.Message);
      }
    }


    public void DebugFormat(string format, params object[] args) {
      if (_isDebugEnabled) {
        QueueOrSendToLog(LogRecordLevel.Debug, string.Format(format, args));
      }
    }


    public void DebugFormat(string format, object arg0) {
      if (_isDebugEnabled) {
        QueueOrSendToLog(LogRecordLevel.Debug, string.Format(format, arg0));
      }
    }


    public void DebugFormat(string format, object arg0, object arg1) {
      if (_isDebugEnabled) {
        QueueOrSendToLog(LogRecordLevel.Debug, string.Format(format, arg0, arg1));
      }
    }


    public void DebugFormat(string format, object arg0, object arg1, object arg2) {
      if (_isDebugEnabled) {
        QueueOrSendToLog(LogRecordLevel.Debug, string.Format(format, arg0, arg1, arg2));
      }
    }

    
    // This member indicates whether method SendToLog will be called asynchronously or synchronously.
    // It is only consulted when the logger QueueOrSendToLog is called.  LogManager always sends records
    // synchronously.
    private bool _isAsynchronous = true;
    // If you change this to true, you will change the order in which items are logged.
    public bool IsAsynchronous { get { return _isAsynchronous; } set { _isAsynchronous = value; } }


    // Can use this member to find the elapsed time between two points.
    private System.DateTime _timeStamp = System.DateTime.MinValue;


    public void SetTimeReference() { _timeStamp = System.DateTime.Now; }


    public void LogElapsedTime(string comment = null) {
      try {
        // MinValue means SetTimeReference has never been called. In that case the method only
        // writes a hint to the console and logs nothing.
        if (_timeStamp == System.DateTime.MinValue) {
          Console.WriteLine("You need to call method Logger.SetTimeReference before making a call to LogElapsedTime.");
          return;
        }
        System.DateTime shortlyAfter = System.DateTime.Now;

        // Calculate the difference.
        TimeSpan diff = shortlyAfter - _timeStamp;

        // Format it into a string.
        System.Text.StringBuilder sbElapsedTime = new System.Text.StringBuilder();
        if (!string.IsNullOrWhiteSpace(comment)) {
          sbElapsedTime.Append(comment);
        }
        sbElapsedTime.Append(" :  Elapsed Time is ");
        // Under one second, whole milliseconds are shown: 250 ms gives "250 milliseconds". Under
        // one minute, seconds and milliseconds are joined by a dot.
        if ((int)diff.TotalSeconds == 0) {
          sbElapsedTime.Append(((int)diff.TotalMilliseconds).ToString());
          sbElapsedTime.Append(" milliseconds");
        } else if ((int)diff.TotalMinutes == 0) {
          sbElapsedTime.Append(diff.Seconds.ToString());
          sbElapsedTime.Append(".");
          sbElapsedTime.Append(diff.Milliseconds.ToString("D3"));
          sbElapsedTime.Append(" seconds");
        } else {
          // From one minute up, the span is shown as a time of day. For example, 90.5 seconds
          // gives "00:01:30.500". Spans of a day or more wrap, because only hours are shown.
          System.DateTime dummyDD = new System.DateTime((long)diff.Ticks);
          sbElapsedTime.Append(dummyDD.ToString("HH:mm:ss.fff"));
        }

        // Log it.
        this.Log(sbElapsedTime.ToString());

      } catch (Exception x) {
        Console.WriteLine("method Logger.LogElapsedTime threw an exception: " + x.Message);
      }


    }


    /// <summary>
    /// The programmer can preemptively turn off logging for this logger (individually).
    /// </summary>
    protected bool _isEnabled = true;
    public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }


    /// <summary>
    /// If IsConsoleOutputEnabled = false, will not send the message to the system WriteLine. 
    /// </summary>
    protected bool _isConsoleOutEnabled = true;
    public bool IsConsoleOutputEnabled { get { return _isConsoleOutEnabled; } set { _isConsoleOutEnabled = value; } }


    /// <summary>
    /// If IsFileOutputEnabled == true, will output the log record to the
    /// log file.  Be sure to set FileOutputFilename first.
    /// </summary>
    protected bool? _isFileOutputEnabled = null;
    public bool? IsFileOutputEnabled { get { return _isFileOutputEnabled; } set { _isFileOutputEnabled = value; } }
    
    
    

    /// <summary>
    /// If IsSystemEventLogOutputEnabled == true, will output the log record to the
    /// Windows System Event Log.  Requires Administrator access rights.
    /// </summary>
    protected bool _isSystemEventLogOutputEnabled = false;
    public bool IsSystemEventLogOutputEnabled { get { return _isSystemEventLogOutputEnabled; } set { _isSystemEventLogOutputEnabled = value; } }


    /// <summary>
    /// Indicates whether this Logger will log Info messages (e.g. logger.Info("Sent email"); 
    /// </summary>
    protected bool _isInfoEnabled = true;
    public bool IsInfoEnabled { get { return _isInfoEnabled; } set { _isInfoEnabled = value; } }

    /// <summary>
    /// Indicates whether this Logger will log Debug messages (e.g. logger.Debug("Instantiating email object");
    /// </summary>
    protected bool _isDebugEnabled = true;
    public bool IsDebugEnabled { get { return _isDebugEnabled; } set { _isDebugEnabled = value; } }


    /// <summary>
    /// Indicates whether this Logger will log Warn messages (e.g. logger.Warn("Email address was not a proper format");
    /// </summary>
    protected bool _isWarnEnabled = true;
    public bool IsWarnEnabled { get { return _isWarnEnabled; } set { _isWarnEnabled = value; } }


    /// <summary>
    /// Indicates whether this Logger will log Error messages (e.g. logger.Error("Attempted to send email to an invalid IP address: " + emailHostIP);
    /// </summary>
    protected bool _isErrorEnabled = true;
    public bool IsErrorEnabled { get { return _isErrorEnabled; } set { _isErrorEnabled = value; } }


    /// <summary>
    /// Indicates whether this Logger will log Fatal messages (e.g. logger.Fatal("Cannot send email.  The email server is down");
    /// </summary>
    protected bool _isFatalEnabled = true;
    public bool IsFatalEnabled { get { return _isFatalEnabled; } set { _isFatalEnabled = value; } }


    public bool? IsAudioOutputEnabled { get { return _isAudioOutputEnabled; } set { _isAudioOutputEnabled = value; } }


    public string FileOutputFolder {
      // An empty folder or filename on this logger falls back to the LogManager default.
      get { return 
        string.IsNullOrEmpty(_fileOutputFolder) ? LogManager.DefaultFileOutputFolder : _fileOutputFolder; 
      }
      set { _fileOutputFolder = value; }
    }


    public string FileOutputFilename {
      get {
        return string.IsNullOrEmpty(_fileOutputFilename) ? LogManager.DefaultFileOutputFilename : _fileOutputFilename;
      }
      set { _fileOutputFilename = value; }
    }


    public string FileOutputPath {
      get {
        string folder = FileOutputFolder;
        // With no folder from either this logger or LogManager, the bare filename is used, which
        // resolves against the process's current directory.
        if (!string.IsNullOrEmpty(folder)) {
          return Path.Combine(folder, FileOutputFilename);
        }
        return FileOutputFilename;
      }
    }


    public void TruncateLogFile() {
      if (!string.IsNullOrWhiteSpace(FileOutputPath)) {
        LogManager.TruncateLogFile(FileOutputPath);
      }
    }


    /// <summary>
    /// This exposes the same static lock that guards file writes, so outside code can serialize its
    /// own access to the log files with it.
    /// </summary>
    public static object FileLockObject { get { return _logFileWriteLockObject; } }

    private static readonly object _logFileWriteLockObject = new object();


    // These members are intended to be set on the config file and read on load.  They are
    // where the Logger instance will route the log record data.
    protected string _fileOutputFolder;
    protected string _fileOutputFilename;


    private string _systemEventLogSourceName = null;
    public string SystemEventLogSourceName {
      get {
        // The name is built from the application's product prefix when the current WPF application
        // implements IApp. Otherwise it falls back to the logger name, then to "LogNut".
        if (string.IsNullOrEmpty(_systemEventLogSourceName)) {
          // Check if we can get the product name from the app.
          IApp app = Application.Current as IApp;
          if (app != null) {
            if (!string.IsNullOrWhiteSpace(Name)) {
              _systemEventLogSourceName = app.ProductIdentificationPrefix + '-' + Name;
            } else {
              _systemEventLogSourceName = app.ProductIdentificationPrefix + '-' + "LogNut";
            }
          } else {
            if (!string.IsNullOrWhiteSpace(Name)) {
              // Unable to get the product name from the app, so just use the name given to the logger.
              _systemEventLogSourceName = Name;
            } else {
              _systemEventLogSourceName = "LogNut";
            }
          }
        }
        return _systemEventLogSourceName;
      }
    }


    private int _eventId = 0;
    public int SystemEventLogEventID { get { return _eventId; } set { _eventId = value; } }


    public void SendToWindowsEventLog(string message, EventLogEntryType entryType) {
      // Empty or whitespace messages are rejected before any event source is created.
      if (string.IsNullOrWhiteSpace(message)) { throw new ArgumentException("argument message to Logger.SendToWindowsEventLog must not be empty."); }

      // The source name is cached on first use, so changing Name afterwards does not change the
      // event source.
      string eventLogName = SystemEventLogSourceName;
      // Creating an event source needs administrator rights. Sources are registered under the
      // "Application" log.
      if (!EventLog.SourceExists(eventLogName)) {
        EventLog.CreateEventSource(eventLogName, "Application");
      }

      using (EventLog eventLog = new EventLog()) {
        eventLog.Source = eventLogName;
        eventLog.WriteEntry(message, entryType, _eventId);
      }
    }


    private static readonly string _pipeName = "LogNut";
    private bool _isNamedPipeOutputEnabled = false;
    public bool IsNamedPipeOutputEnabled { get { return _isNamedPipeOutputEnabled; } set { _isNamedPipeOutputEnabled = value; } }


    private ManualResetEvent signal = new ManualResetEvent(false);
    public void SendToNamedPipe(string message) {
      if (string.IsNullOrWhiteSpace(message)) { throw new ArgumentException("argument message to Logger.SendToNamedPipe must not be empty."); }

      // Every message opens a new pipe server, and the call blocks until a client connects. With
      // named pipe output enabled and no reader, the logging thread waits here.
      using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.Out, NamedPipeServerStream.MaxAllowedServerInstances,
        PipeTransmissionMode.Byte, PipeOptions.Asynchronous)) {
        Console.WriteLine("Waiting for a Pipe connection...");
        signal.Reset();
        IAsyncResult connection = pipeServer.BeginWaitForConnection((_) => {
          signal.Set();
        }, null);
        signal.WaitOne();

        Console.WriteLine("Client connected.");
        try {
          // The pipe can be written only once EndWaitForConnection has completed the connection.
          pipeServer.EndWaitForConnection(connection);
          using (StreamWriter sw = new StreamWriter(pipeServer)) {
            sw.AutoFlush = true;
            sw.WriteLine(message);
          }
        }
        // Catch the IOException that is raised if the pipe is broken or disconnected.
        catch (IOException e) {
          Console.WriteLine("Error in Logger.SendToNamedPipe: " + e.Message);
        }
      }
    }

    public void GotConnection() {

    }

    protected bool _isSendingToLocalHost = false;
    public bool IsSendingToLocalHost { get { return _isSendingToLocalHost; } set { _isSendingToLocalHost = value; } }


    internal void SendToLog(LogRecord logRecord) {

      // this flag is used to make sure we call AddMeToRegistry once (only) per Logger
      bool hasWrittenThisLogger = false;


      string logMessage = logRecord.Message;


      // These are used for sending to the system event log and named pipe.
      StringBuilder sbSb;
      string messageToNonFileLogs;
      // In design mode, text for the event log and named pipe gets a leading "v". The console gets
      // the same marker only when no prefix is shown.
      if (LogManager.IsInDesignMode) {
        messageToNonFileLogs = "v" + logMessage;
      } else {
        messageToNonFileLogs = logMessage;
      }


      // If wrote to the console, remember to AddMeToRegistry.
      if (_isConsoleOutEnabled) {
        sbSb = new StringBuilder();
        if (LogManager.IsShowingPrefix) {
          sbSb.Append(LogManager.GetPrefix(logRecord));
        } else if (LogManager.IsInDesignMode) {
          sbSb.Append('v');
        }

        sbSb.Append(logMessage);
        Console.WriteLine(sbSb.ToString());
        hasWrittenThisLogger = true;
      }


      // Log to system event log?
      // The decision to log to the system event log must be made at both the level of the logger,
      // and at the level of LogManager.
      if (IsSystemEventLogOutputEnabled && LogManager.IsSystemEventLogOutputEnabled) {
        EventLogEntryType eventLogEntryType;
        switch (logRecord.Level) {
          case LogRecordLevel.Error:
          case LogRecordLevel.Fatal:
            eventLogEntryType = EventLogEntryType.Error;
            break;
          case LogRecordLevel.Warn:
            eventLogEntryType = EventLogEntryType.Warning;
            break;
          default:
            eventLogEntryType = EventLogEntryType.Information;
            break;
        }
        SendToWindowsEventLog(messageToNonFileLogs, eventLogEntryType);
      }


      // Log to named pipe?
      if (IsNamedPipeOutputEnabled) {
        SendToNamedPipe(messageToNonFileLogs);
      }


      // Is audio output enabled for this logger?
      // Nullable so that a setting of null is equivalent to a setting of true, for audio logging.
      if (!_isAudioOutputEnabled.HasValue || _isAudioOutputEnabled.Value) {
        // Now check if application has enabled audio output.
        if (logRecord.Level != LogRecordLevel.Info) {
          if (LogManager.IsAudioOutputEnabled) {
            LogManager.PlayLoggerSound(logRecord.Level);
          }
        }
      }


      // Can turn logging for this logger off independently of LogManager's logging flag.
      // Nullable so that a setting of null is equivalent to a setting of true, for file logging.
      if (!_isFileOutputEnabled.HasValue || _isFileOutputEnabled.Value) {
        // The file lock is held from here, so that no other writer truncates, rolls or writes the
        // files between this record's checks and its write.
        if (LogManager.IsFileOutputEnabled) lock (_logFileWriteLockObject) {
        
          // Output the trace to the file.
          // To accomplish this, we first need to get each piece of log data
          // then format it.
          StringBuilder sb1 = new StringBuilder();
          bool isFirstFileOutputOfRun = LogManager._isFirstFileOutput;
          // The run header is written only once per process, by whichever logger first reaches
          // file output, because the flag lives on LogManager.
          if (LogManager._isFirstFileOutput) {
            LogManager._isFirstFileOutput = false;
            if (LogManager.IsInsertingTimestampAtEachProgramRun) {
              if (LogManager.IsInsertingLineBetweenTraces) {
                sb1.AppendLine();
              }
              var now = System.DateTime.Now;
              sb1.Append(now.DayOfWeek);
              sb1.Append(", ");
              sb1.Append(LogRecord.GetTimeStamp(now, includeFramesOfASecond: false));
              sb1.AppendLine(" ----------[ K-Frame Menu Log Start ]----------");
            }
          }

          if (LogManager.IsInsertingLineBetweenTraces) {
            sb1.AppendLine();
          }
          if (LogManager.IsShowingPrefix) {
            sb1.Append(LogManager.GetPrefix(logRecord));
          }
          sb1.Append(logMessage);
          sb1.Append(LogManager.FileRecordSeparator);
          string recordToFile = sb1.ToString();


          // Truncation at program start happens only when the folder already existed, or when
          // there is none and the file is in the current directory. A folder created here is new
          // and has nothing to truncate, so it counts as the run's truncation.
          // The LogManager flag limits truncation to once per process across all loggers.
          if (!string.IsNullOrWhiteSpace(FileOutputFolder) && !Directory.Exists(FileOutputFolder)) {
            Directory.CreateDirectory(FileOutputFolder);
            LogManager._hasTruncatedLogFile = true;
          } else {
            if (LogManager.IsTruncatingAtEachProgramRun) {
              if (!LogManager._hasTruncatedLogFile) {
                this.TruncateLogFile();
                LogManager._hasTruncatedLogFile = true;
              }
            }
          }
          string logFullPath = FileOutputPath;


          FileMode fileOpenMode = FileMode.Append;
          if (LogManager.FileRollingMode == RollingMode.Roll) {
            // FileMode.Create empties an existing file, so in this mode the first write of each
            // run replaces the file and the later ones append to it.
            if (isFirstFileOutputOfRun) {
              fileOpenMode = FileMode.Create;
            }
          } else if (LogManager.FileRollingMode == RollingMode.Size) {
            //== Roll the log file when it reaches a given size,
            // Determine size of proposed log record.
            var lengthOfNewRecord = recordToFile.Length;
            // Determine if file exists.
            if (File.Exists(logFullPath)) {
              // Determine size of log file.
              FileInfo info = new FileInfo(logFullPath);
              var logFileSize = info.Length;

              // Determine if Size of log file plus size of new trace record
              // would exceed maximum file size.
              if (logFileSize + lengthOfNewRecord > LogManager.MaximumFileSize) {
                // Determine if we have any MaxSizeRollBackups
                int numRollBackupFilesKept = LogManager.MaxSizeRollBackups;
                // With zero backups nothing is kept: the existing file is emptied and this record
                // starts it afresh.
                if (numRollBackupFilesKept == 0) {
                  // If no rollbacks required, then truncate file and continue with logging.
                  fileOpenMode = FileMode.Truncate;
                } else {
                  bool successfulFileMoveHasOccurred = false;
                  // Backups are tried from 1 upward, and the live file moves to the first free
                  // number. With backups 1 and 2 present and a limit of 3, the live file becomes
                  // backup 3.
                  for (int i = 1; i <= numRollBackupFilesKept; i++) {
                    string possibleNewFilename = LogManager.FilenameForSizeRollBackup(logFullPath, i);

                    // Use the first filename in sequence that hasn't already been used.
                    if (!File.Exists(possibleNewFilename)) {
                      successfulFileMoveHasOccurred = true;
                      File.Move(logFullPath, possibleNewFilename);
                      break;
                    }
                  }
                  // If we have used all numbers up to MaxSizeRollBackups,
                  // (1) delete file at filename 1;
                  // (2) resequence the remaining files; and
                  // (3) use the highest number for the new file.
                  if (!successfulFileMoveHasOccurred) {
                    // (1) delete file at filename 1;
                    string firstRollBackupFilename = LogManager.FilenameForSizeRollBackup(logFullPath, 1);
                    File.Delete(firstRollBackupFilename);

                    // (2) resequence the remaining files; and
                    for (int i = 2; i <= numRollBackupFilesKept; i++) {
                      string currentName = LogManager.FilenameForSizeRollBackup(logFullPath, i);
                      string newName = LogManager.FilenameForSizeRollBackup(logFullPath, (i - 1));
                      File.Move(currentName, newName);
                    }

                    // (3) ... and use the highest number for the new file.
                    string highestNumberedBackupFilename = LogManager.FilenameForSizeRollBackup(logFullPath, numRollBackupFilesKept);
                    File.Move(logFullPath, highestNumberedBackupFilename);
                    // The live file has just been moved away, so CreateNew makes a fresh one.
                    fileOpenMode = FileMode.CreateNew;
                  }
                }
              }
            }

          } else if (LogManager.FileRollingMode == RollingMode.Date) {
            // The period of the last write is compared with the current one. When they differ, the
            // old file is renamed after its own period and a fresh file is started.
            if (LogManager.TimeRollPoint != RollPoint.NotApplicable) {
              // Determine if file exists.
              if (File.Exists(logFullPath)) {
                // Determine the last write time of the file.
                FileInfo info = new FileInfo(logFullPath);
                DateTime lastFileWriteTime = info.LastWriteTime;
                DateTime now = System.DateTime.Now;

                if (LogManager.TimeRollPoint == RollPoint.TopOfHour) {
                  // The date and the hour are compared, so a write at 14:xx and one at 15:xx, or
                  // at 14:xx on another day, fall in different periods.
                  if (lastFileWriteTime.Date != now.Date || lastFileWriteTime.Hour != now.Hour) {
                    fileOpenMode = FileMode.CreateNew;
                  }
                } else if (LogManager.TimeRollPoint == RollPoint.TopOfDay) {
                  // The whole date is compared, so any change of calendar day counts as a new
                  // period.
                  if (lastFileWriteTime.Date != now.Date) {
                    fileOpenMode = FileMode.CreateNew;
                  }
                } else if (LogManager.TimeRollPoint == RollPoint.TopOfWeek) {
                  CultureInfo myCI = CultureInfo.CurrentUICulture;
                  // Weeks are counted under the current UI culture's calendar. Weeks start on
                  // Sunday, and the first week is the first full one, so days before that first
                  // Sunday belong to the last week of the year before. Writes seven or more days
                  // apart are in different weeks even when their week numbers match.
                  int lastWriteWeek = myCI.Calendar.GetWeekOfYear(lastFileWriteTime, CalendarWeekRule.FirstFullWeek, DayOfWeek.Sunday);
                  int nowWeek = myCI.Calendar.GetWeekOfYear(now, CalendarWeekRule.FirstFullWeek, DayOfWeek.Sunday);

                  if (nowWeek != lastWriteWeek || (now - lastFileWriteTime).TotalDays >= 7) {
                    fileOpenMode = FileMode.CreateNew;
                  }
                } else if (LogManager.TimeRollPoint == RollPoint.TopOfMonth) {
                  int lastWriteMonth = lastFileWriteTime.Month;
                  int nowMonth = now.Month;
                  if (nowMonth != lastWriteMonth || now.Year != lastFileWriteTime.Year) {
                    fileOpenMode = FileMode.CreateNew;
                  }
                }


                // If the file has seen a write during an earlier time period, rename the backup
                // to include an identifier for the time period, and start a new file.
                if (fileOpenMode == FileMode.CreateNew) {
                  // The backup name is built from the time of the last write, so it names the
                  // period the old records belong to and not the current one.
                  string backupNameForPreviousTimePeriod = LogManager.FilenameForTimeRollBackup(logFullPath, lastFileWriteTime);
                  File.Move(logFullPath, backupNameForPreviousTimePeriod);
                }
              } else {
                // When no file exists yet, CreateNew starts one.
                fileOpenMode = FileMode.CreateNew;
              }
            }
          }
  


          hasWrittenThisLogger = true;
          try {         
            // Lock this block of code; lock will become free automatically it if doesn't release.
            lock (_logFileWriteLockObject) {
              // The stream and writer are disposed after each record, so the file is closed
              // between writes and can be moved by the next roll.
              using (FileStream fs = new FileStream(logFullPath, fileOpenMode)) {
                using (StreamWriter sw = new StreamWriter(fs)) {
                  sw.WriteLine(recordToFile);
                }
              }
            } // end lock
          } catch (Exception x) {
            Console.WriteLine(x.GetType() + " in attempting to write to log file " + logFullPath + " : " + x.Message);
            CsLib.IApp app = Application.Current as IApp;
            string productName;
            if (app == null) {
              productName = "LogNut issue";
            } else {
              productName = app.ProductIdentificationPrefix + "  " + app.TheInterlocution.GetAnExpressionOfDismay();
            }
            GvMessageBox.NotifyUserOfError(
              "Unable to write to the log file.",
              "Getting an " + x.GetType() + " trying to write to the log file " + logFullPath,
              productName,
              x,
              null,
              4);
          }
        }
      }

      // If the message was logged to file or to the console,
      // count this logger in the LogNutRegistry.
      if (hasWrittenThisLogger) {
        this.AddMeToRegistry();
      }
    }


    /// <summary>
    ///     returns true if this logging level is enabled for this logger AND the LogManager.
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    protected bool IsEnabledForLevel(LogRecordLevel level) {
      // Default to setting it false.
      bool enableIt = false;
      
      // A record passes only when this logger and LogManager are both enabled, and both allow the
      // level. Any level not listed here passes.
      if (this._isEnabled && LogManager.IsLoggingEnabled) {
        switch (level) {
          case LogRecordLevel.Info:
            enableIt = this._isInfoEnabled && LogManager.IsInfoEnabled;
            break;

          case LogRecordLevel.Debug:
            enableIt = this._isDebugEnabled && LogManager.IsDebugEnabled;
            break;

          case LogRecordLevel.Warn:
            enableIt = this._isWarnEnabled && LogManager.IsWarnEnabled;
            break;

          case LogRecordLevel.Error:
            enableIt = this._isErrorEnabled && LogManager.IsErrorEnabled;
            break;

          case LogRecordLevel.Fatal:
            enableIt = this._isFatalEnabled && LogManager.IsFatalEnabled;
            break;

          default:
            enableIt = true;
            break;
        }
      }
      return enableIt;
    }


    /// <summary>
    /// If the logger has a Name, add it to the registry of loggers that have logged at least
    /// one log entry.  Loggers without a Name are just for possibly logging something.
    /// </summary>
    private void AddMeToRegistry() {
      if (!string.IsNullOrWhiteSpace(this.Name)) {
        LogNutRegistry.The.AddLogger(this);
      }
    }

    private void QueueOrSendToLog(LogRecordLevel logLevel, string theMessageToLog) {

      // This is the one gate all public logging methods share. The Log overloads rely on it alone,
      // while the level methods also check their own flag first so that ToString and Format run
      // only when that level is on.
      if (IsEnabledForLevel(logLevel)) {
        LogRecord logRecord = new LogRecord(theMessageToLog, LogManager.IsShowingPrefix, logLevel, SourceHostName, Name, IsShowingFractionsOfASecond);
        logRecord.IsInDesignMode = LogManager.IsInDesignMode;

        // Send the record either to the queue or right awy for sending.
        if (_isAsynchronous) {
          LogManager.AddToLogRecordsToSend(this, logRecord);
        } else {
          SendToLog(logRecord);
        }
      }
    }


    protected bool _isShowingFractionsOfASecond = false;
    public bool IsShowingFractionsOfASecond { get { return _isShowingFractionsOfASecond; } set { _isShowingFractionsOfASecond = value;  } }

    protected bool _isShowingTypeForInfo = true;
    protected bool _isShowingTimeAs24Hour = false;

    protected bool _hasThreadExited = false;

  }


}
