/*
 * Holds the process-wide logging settings, hands out Logger objects, and moves queued log records
 * to a background task that writes them. Most settings come from a registry override read through
 * LogNutRegistry.The when one is present, and otherwise from an in-memory static value. The
 * override is cached for a few seconds before the registry is read again. Loggers come from
 * GetLogger: the named overload searches a shared list, and the parameterless one keeps a single
 * lazily made instance. AddToLogRecordsToSend queues each record and starts SendLogs on a task
 * whenever none is running. SendLogs hands each record back to its own Logger. Further helpers
 * build line prefixes and roll-backup file names, and disposing any instance cancels the shared
 * task.
 */
namespace LogNut
{
    using CsLib;
    using LogNut.Properties;
    using System;
    using System.Collections.Generic;
    using System.Security.Permissions;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Nearly all state is static, so every instance shares it. An instance matters only because
    /// Dispose or the finalizer runs Cleanup, which stops the shared transmission task.
    /// </summary>
    public class LogManager : IDisposable
    {
        /// <summary>
        /// Restored by SetToDefaults and exposed unchanged through
        /// DefaultValueOfDefaultFileOutputFolder, so callers can tell whether the folder was
        /// changed.
        /// </summary>
        private const string _defaultValueOfDefaultFileOutputFolder = @"C:\K-FrameLog";
        /// <summary>
        /// Name of the unnamed logger. GetLogger(string) maps a blank name to it, and
        /// HaveLoggerWithName turns a blank search name into the same empty string, so all blank
        /// names reach one logger.
        /// </summary>
        private const string _defaultLoggerName = "";
        /// <summary>
        /// Appended after the marker line that TruncateLogFile writes, and exposed through
        /// FileRecordSeparator.
        /// </summary>
        private const char _fileRecordSeparator = '¶';  // option-shift-7
        /// <summary>
        /// Number of seconds a cached registry override stays fresh before a getter reads the
        /// registry again. IsAudioOutputEnabled does not use it and refreshes after 2 seconds
        /// instead.
        /// </summary>
        private const double _intervalBetweenRegistryChecks = 10.0; // 10 seconds
        /// <summary>
        /// Upper bound accepted by the MaximumFileSize setter. The setter also uses it when given
        /// zero, and it is the starting value of _maximumFileSize.
        /// </summary>
        internal const uint _logFileSizeLimit = 1048576;
        /// <summary>
        /// Level names returned by LevelString. Info is also the fallback for any level not listed
        /// there.
        /// </summary>
        public const string _infoPrefix = "Info";
        public const string _warnPrefix = "Warn";
        public const string _errorPrefix = "Error";
        public const string _fatalPrefix = "Fatal";
        public const string _debugPrefix = "Debug";

        // flag indicating this is a visual designer output, not a 'live' log
        internal const string _visualDesignerIndicator = "v";

        #region static variables

        /// <summary>
        /// Read by SendLogs between records so the loop can stop early. It is taken from
        /// _cancellationTokenSource whenever AddToLogRecordsToSend creates a new source.
        /// </summary>
        private static CancellationToken _cancellationToken;
        /// <summary>
        /// Null until the first record is queued. Cleanup sets it back to null after cancelling, so
        /// the next queued record creates a fresh source and token.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// The DefaultFileOutputFilename setter changes this, and a non-blank value also switches
        /// in-memory file output back on.
        /// </summary>
        private static string _defaultFileOutputFilename = "K-FrameLog.txt";
        private static string _defaultFileOutputFolder = _defaultValueOfDefaultFileOutputFolder;
        /// <summary>
        /// Created lazily by the parameterless GetLogger. It is never added to _theLoggers, so name
        /// lookups never find it.
        /// </summary>
        private static Logger defaultLogger;
        internal static bool _hasTruncatedLogFile = false;
        private static bool _isAudioOutputEnabled = false;
        private static bool _isAudioOutputEnabledForDebug = true;
        private static bool _isDebugEnabled = true;
        private static bool _isErrorEnabled = true;
        private static bool _isFatalEnabled = true;
        private static bool _isFileOutputEnabled = true;
        internal static bool _isFirstFileOutput = true;
        /// <summary>
        /// Seeded once in the static constructor and changeable through IsInDesignMode. When true,
        /// both GetPrefix overloads append _visualDesignerIndicator.
        /// </summary>
        private static bool _isInDesignMode;
        private static bool _isInfoEnabled = true;
        private static bool _isInsertingLineBetweenTraces = true;
        private static bool _isInsertingTimestampAtEachProgramRun = true;
        /// <summary>
        /// In-memory fallback for IsLoggingEnabled. SendLogs sets it to false when sending throws.
        /// </summary>
        private static bool _isLoggingEnabled = true;
        /// <summary>
        /// Once a registry-reading getter's catch sets this, every getter that checks it skips the
        /// registry for the rest of the process. Nothing here clears it.
        /// </summary>
        private static bool _isProblemWithRegistry;
        /// <summary>
        /// Makes the two GetLogger overloads call EnsureLogNutRegistryTreeExists only on their
        /// first call.
        /// </summary>
        private static bool _isRegistryCheckDone = false;
        private static bool _isShowingHostInPrefix = false;
        private static bool _isShowingLevelInPrefix = true;
        private static bool _isShowingPrefix = true;
        private static bool _isShowingTimestampInPrefix = true;
        protected static bool _isSystemEventLogOutputEnabled = true;
        private static bool _isWarnEnabled = true;
        private static bool _isTruncatingAtEachProgramRun = false;
        /// <summary>
        /// Guards both _theLoggers and the lazy creation of defaultLogger.
        /// </summary>
        private static readonly object _loggerListLockObject = new object();
        /// <summary>
        /// Runs SendLogs. AddToLogRecordsToSend replaces it with a new task whenever it is null or
        /// not in the Running state.
        /// </summary>
        private static Task _logTransmissionTask;
        internal static uint _maximumFileSize = _logFileSizeLimit;
        /// <summary>
        /// Used by MaxSizeRollBackups only when the registry gives no backup count.
        /// </summary>
        internal static int _maxSizeRollBackups = 39;
        /// <summary>
        /// Guards enqueueing, dequeueing and the decision to start a new task, so producers and
        /// SendLogs never touch the queue at the same moment.
        /// </summary>
        private static object _queueLockObject = new object();
        /// <summary>
        /// Created on first access through QueueOfLogRecordsToSend.
        /// </summary>
        internal static Queue<LogSendRequest> _queueOfLogRecordsToSend;

        /// <summary>
        /// A null or whitespace value counts as no override, and DefaultFileOutputFolder then
        /// returns _defaultFileOutputFolder.
        /// </summary>
        private static string _registryOverride_DefaultFileOutputFolder;
        /// <summary>
        /// For each nullable override, null means the registry holds no value and the getter falls
        /// back to the matching in-memory field. A null result is still cached for the full
        /// interval.
        /// </summary>
        private static bool? _registryOverride_IsAudioOutputEnabled = null;
        private static bool? _registryOverride_IsFileOutputEnabled = null;
        private static bool? _registryOverride_IsInsertingLineBetweenTraces = null;
        private static bool? _registryOverride_IsInsertingTimestampAtEachProgramRun = null;
        private static bool? _registryOverride_IsLoggingEnabled = null;
        private static bool? _registryOverride_IsTruncatingAtEachProgramRun = null;
        /// <summary>
        /// These three overrides are read only once, in the static constructor, and are never
        /// refreshed later, unlike the timed ones above.
        /// </summary>
        private static uint? _registryOverride_MaximumFileSize;
        private static int? _registryOverride_MaxFileSizeBackups;
        private static RollingMode? _registryOverride_RollingMode;
        internal static RollingMode _rollingMode = RollingMode.Size;
        /// <summary>
        /// Played by PlayLoggerSound, one per level. The file names returned by SoundFileFor match
        /// these resource names.
        /// </summary>
        internal static System.IO.UnmanagedMemoryStream _soundResourceForDebug = LogNut.Properties.Resources.Moog01;
        internal static System.IO.UnmanagedMemoryStream _soundResourceForWarn = LogNut.Properties.Resources.DrumHit2;
        internal static System.IO.UnmanagedMemoryStream _soundResourceForError = LogNut.Properties.Resources.DrumHit;
        internal static System.IO.UnmanagedMemoryStream _soundResourceForFatal = LogNut.Properties.Resources.BreakingGlass;
        private static List<Logger> _theLoggers;
        /// <summary>
        /// Decides how much of the backup time FilenameForTimeRollBackup puts into the file name.
        /// </summary>
        internal static RollPoint _timeRollPoint = RollPoint.TopOfDay;
        /// <summary>
        /// Starting at DateTime.MinValue makes the elapsed time on first read far larger than any
        /// interval. The first get of each property therefore always reads the registry, unless
        /// registry reads have already been switched off.
        /// </summary>
        private static DateTime _whenGot_IsAudioOutputEnabled = DateTime.MinValue;
        private static DateTime _whenGot_IsFileOutputEnabled = DateTime.MinValue;
        private static DateTime _whenGot_IsInsertingLineBetweenTraces = DateTime.MinValue;
        private static DateTime _whenGot_IsInsertingTimestampAtEachProgramRun = DateTime.MinValue;
        private static DateTime _whenGot_IsLoggingEnabled = DateTime.MinValue;
        private static DateTime _whenGot_IsTruncatingAtEachProgramRun = DateTime.MinValue;
        private static DateTime _whenGot_DefaultFileOutputFolder = DateTime.MinValue;

        #endregion static variables

        /// <summary>
        /// Runs once, before the first use of LogManager. It records the designer flag and takes
        /// the three one-time registry overrides.
        /// </summary>
        static LogManager()
        {
            _isInDesignMode = CsLib.DesignerProperties.IsInDesignMode;
            _registryOverride_MaximumFileSize = LogNutRegistry.The.MaximumFileSize;
            _registryOverride_MaxFileSizeBackups = LogNutRegistry.The.MaxSizeRollBackups;
            _registryOverride_RollingMode = LogNutRegistry.The.FileRollingMode;
        }

        #region Get-Logger methods

        /// <summary>
        /// A blank name first returns the only logger in the list, whatever its name, when exactly
        /// one exists. Otherwise the name becomes empty and is looked up case-insensitively, and a
        /// new logger is created and added if none matches. For example, with only "Net" listed,
        /// GetLogger("") returns "Net". With "Net" and "Db" listed, it returns or creates the
        /// logger named "".
        /// </summary>
        public static Logger GetLogger(string loggerName = "")
        {
            // Ensures the registry tree exists before any settings are read from it.
            if (!_isRegistryCheckDone)
            {
                _isRegistryCheckDone = true;
                LogNutRegistry.The.EnsureLogNutRegistryTreeExists();
            }

            Logger theLogger = null;
            if (string.IsNullOrWhiteSpace(loggerName))
            {
                lock (_loggerListLockObject)
                {
                    if (_theLoggers != null)
                    {
                        if (_theLoggers.Count == 1)
                        {
                            theLogger = _theLoggers[0];
                        }
                    }
                }

                if (theLogger != null)
                {
                    return theLogger;
                }

                loggerName = _defaultLoggerName;
            }

            // Lookup and insertion share one lock, so two threads asking for the same new name get
            // the same Logger rather than two entries.
            lock (_loggerListLockObject)
            {
                var pair = HaveLoggerWithName(loggerName);
                if (pair.Item1)
                {
                    theLogger = pair.Item2;
                }
                else
                {
                    theLogger = new Logger(loggerName);
                    // The list is created on first insertion. Until then HaveLoggerWithName
                    // reports no match.
                    if (_theLoggers == null)
                    {
                        _theLoggers = new List<Logger>();
                    }
                    _theLoggers.Add(theLogger);
                }
            }

            return theLogger;
        }

        /// <summary>
        /// Ignores _theLoggers entirely. Its Logger lives only in defaultLogger, so it is separate
        /// from any logger made by the named overload, including the empty-named one.
        /// </summary>
        public static Logger GetLogger()
        {
            if (!_isRegistryCheckDone)
            {
                _isRegistryCheckDone = true;
                LogNutRegistry.The.EnsureLogNutRegistryTreeExists();
            }

            // The lazy creation is locked, so concurrent first calls all get the same Logger.
            lock (_loggerListLockObject)
            {
                if (defaultLogger == null) defaultLogger = new Logger();
            }
            return defaultLogger;
        }

        /// <summary>
        /// These static shortcuts all go through the parameterless GetLogger, so every message they
        /// log goes through defaultLogger.
        /// </summary>
        public static void Log(string message)
        {
            var logger = LogManager.GetLogger();
            logger.Log(message);
        }

        public static void LogDebug(string message)
        {
            var logger = LogManager.GetLogger();
            logger.Debug(message);
        }

        public static void Warn(string message)
        {
            var logger = LogManager.GetLogger();
            logger.Warn(message);
        }

        public static void LogError(string message)
        {
            var logger = LogManager.GetLogger();
            logger.Error(message);
        }

        public static void LogFatal(string message)
        {
            var logger = LogManager.GetLogger();
            logger.Fatal(message);
        }

        public static void LogException(string someContextualInfor, Exception x)
        {
            var logger = LogManager.GetLogger();
            logger.LogException(someContextualInfor, x);
        }

        public static void LogException(Exception x)
        {
            var logger = LogManager.GetLogger();
            logger.LogException(x);
        }

        #endregion Get-Logger methods

        #region Properties

        #region static properties

        /// <summary>
        /// On each get, the registry is read again if more than _intervalBetweenRegistryChecks
        /// seconds have passed, and a registry value wins over the in-memory one. For example, a
        /// get at 0 s reads the registry, gets at 5 s reuse that result, and a get at 11 s reads it
        /// again. The setter changes only the in-memory value, which stays hidden while the
        /// registry holds a value.
        /// </summary>
        public static bool IsLoggingEnabled
        {
            get
            {
                if (!_isProblemWithRegistry)
                {
                    try
                    {
                        if ((DateTime.Now - _whenGot_IsLoggingEnabled).TotalSeconds > LogManager._intervalBetweenRegistryChecks)
                        {
                            _registryOverride_IsLoggingEnabled = LogNutRegistry.The.IsLoggingEnabled;
                            _whenGot_IsLoggingEnabled = DateTime.Now;
                        }

                        // if Registry has a value use it, otherwise fall through to in-memory static value
                        if (_registryOverride_IsLoggingEnabled.HasValue)
                        {
                            return _registryOverride_IsLoggingEnabled.Value;
                        }
                    }
                    catch (Exception x)
                    {
                        System.Console.WriteLine("Alert! LogManager.IsLoggingEnabled had a " + x.GetType() + " trying to access the Registry: " + x.Message);
                        // The first registry failure switches off registry reads in every getter
                        // that checks this flag. This get then returns the in-memory value.
                        _isProblemWithRegistry = true;
                    }
                }

                return LogManager._isLoggingEnabled;
            }
            set
            { LogManager._isLoggingEnabled = value; }
        }

        /// <summary>
        /// Same cached registry-first pattern as IsLoggingEnabled. SetToDefaults and the
        /// DefaultFileOutputFilename setter write only the in-memory value beneath it.
        /// </summary>
        public static bool IsFileOutputEnabled
        {
            get
            {
                if (!_isProblemWithRegistry)
                {
                    try
                    {
                        if ((DateTime.Now - _whenGot_IsFileOutputEnabled).TotalSeconds > LogManager._intervalBetweenRegistryChecks)
                        {
                            _registryOverride_IsFileOutputEnabled = LogNutRegistry.The.IsFileOutputEnabled;
                            _whenGot_IsFileOutputEnabled = DateTime.Now;
                        }

                        // if Registry has a value use it, otherwise fall through to in-memory static value
                        if (_registryOverride_IsFileOutputEnabled.HasValue)
                        {
                            return _registryOverride_IsFileOutputEnabled.Value;
                        }
                    }
                    catch (Exception x)
                    {
                        System.Console.WriteLine("Alert! LogManager.IsFileOutputEnabled had a " + x.GetType() + " trying to access the Registry: " + x.Message);
                        _isProblemWithRegistry = true;
                    }
                }

                return LogManager._isFileOutputEnabled;
            }
            set
            { LogManager._isFileOutputEnabled = value; }
        }

        public static bool IsSystemEventLogOutputEnabled
        {
            get { return LogManager._isSystemEventLogOutputEnabled; }
            set { LogManager._isSystemEventLogOutputEnabled = value; }
        }

        public static bool IsInfoEnabled
        {
            get { return LogManager._isInfoEnabled; }
            set { LogManager._isInfoEnabled = value; }
        }

        public static bool IsDebugEnabled
        {
            get { return LogManager._isDebugEnabled; }
            set { LogManager._isDebugEnabled = value; }
        }

        public static bool IsWarnEnabled
        {
            get { return LogManager._isWarnEnabled; }
            set { LogManager._isWarnEnabled = value; }
        }

        public static bool IsErrorEnabled
        {
            get { return LogManager._isErrorEnabled; }
            set { LogManager._isErrorEnabled = value; }
        }

        public static bool IsFatalEnabled
        {
            get { return LogManager._isFatalEnabled; }
            set { LogManager._isFatalEnabled = value; }
        }

        /// <summary>
        /// Read-only; always the empty name used for the unnamed logger.
        /// </summary>
        public static string DefaultLoggerName
        {
            get { return LogManager._defaultLoggerName; }
        }

        public static bool IsShowingPrefix
        {
            get { return LogManager._isShowingPrefix; }
            set { LogManager._isShowingPrefix = value; }
        }

        public static bool IsShowingTimestampInPrefix
        {
            get { return LogManager._isShowingTimestampInPrefix; }
            set { LogManager._isShowingTimestampInPrefix = value; }
        }

        public static bool IsShowingHostInPrefix
        {
            get { return LogManager._isShowingHostInPrefix; }
            set { LogManager._isShowingHostInPrefix = value; }
        }

        /// <summary>
        /// The four-argument GetPrefix shows the level only when this is true and the level is not
        /// Info.
        /// </summary>
        public static bool IsShowingLevelInPrefix
        {
            get { return _isShowingLevelInPrefix; }
            set { _isShowingLevelInPrefix = value; }
        }

        /// <summary>
        /// Same registry-first pattern, but refreshed every 2 seconds instead of every
        /// _intervalBetweenRegistryChecks, so changes to the audio setting take effect sooner.
        /// </summary>
        public static bool IsAudioOutputEnabled
        {
            get
            {
                if (!_isProblemWithRegistry)
                {
                    try
                    {
                        var secondsSinceCheckedRegistry = (DateTime.Now - _whenGot_IsAudioOutputEnabled).TotalSeconds;
                        if (secondsSinceCheckedRegistry > 2)
                        {
                            _registryOverride_IsAudioOutputEnabled = LogNutRegistry.The.IsAudioOutputEnabled;
                            _whenGot_IsAudioOutputEnabled = DateTime.Now;
                        }

                        // if Registry has a value use it, otherwise fall through to in-memory static value
                        if (_registryOverride_IsAudioOutputEnabled.HasValue)
                        {
                            return _registryOverride_IsAudioOutputEnabled.Value;
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine("Alert! LogManager.IsAudioOutputEnabled had a " + x.GetType() + " trying to access the Registry: " + x.Message);
                        _isProblemWithRegistry = true;
                    }
                }

                return LogManager._isAudioOutputEnabled;
            }
            set { LogManager._isAudioOutputEnabled = value; }
        }

        public static bool IsAudioEnabledForDebug
        {
            get
            {
                return LogManager._isAudioOutputEnabledForDebug;
            }
            set { LogManager._isAudioOutputEnabledForDebug = value; }
        }

        /// <summary>
        /// Info and any other unlisted level return an empty string, matching the levels for which
        /// PlayLoggerSound plays nothing.
        /// </summary>
        public static string SoundFileFor(LogRecordLevel logRecordLevel)
        {
            switch (logRecordLevel)
            {
                case LogRecordLevel.Debug: return "Moog01.wav";
                case LogRecordLevel.Warn: return "DrumHit2.wav";
                case LogRecordLevel.Error: return "DrumHit.wav";
                case LogRecordLevel.Fatal: return "BreakingGlass.wav";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// A whitespace or empty registry value is treated as absent, so the in-memory folder is
        /// returned.
        /// </summary>
        public static string DefaultFileOutputFolder
        {
            get
            {
                if (!_isProblemWithRegistry)
                {
                    try
                    {
                        var secondsSinceCheckedRegistry = (DateTime.Now - _whenGot_DefaultFileOutputFolder).TotalSeconds;
                        if (secondsSinceCheckedRegistry > _intervalBetweenRegistryChecks)
                        {
                            // Refreshes both the cached override and its timestamp.
                            GetDefaultFileOutputFolderFromRegistry();
                        }

                        // if Registry has a value use it, otherwise fall through to in-memory static value
                        if (!string.IsNullOrWhiteSpace(_registryOverride_DefaultFileOutputFolder))
                        {
                            return _registryOverride_DefaultFileOutputFolder;
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine("Alert! LogManager.DefaultFileOutputFolder had a " + x.GetType() + " trying to access the Registry: " + x.Message);
                        _isProblemWithRegistry = true;
                    }
                }

                return _defaultFileOutputFolder;
            }
            set { _defaultFileOutputFolder = value; }
        }

        /// <summary>
        /// Public so callers can force a reread outside the timed check. It has no try, so a
        /// registry exception called from here reaches the caller and does not set
        /// _isProblemWithRegistry.
        /// </summary>
        public static void GetDefaultFileOutputFolderFromRegistry()
        {
            _registryOverride_DefaultFileOutputFolder = LogNutRegistry.The.DefaultFileOutputFolder;
            _whenGot_DefaultFileOutputFolder = DateTime.Now;
        }

        public static string DefaultValueOfDefaultFileOutputFolder
        {
            get { return _defaultValueOfDefaultFileOutputFolder; }
        }

        /// <summary>
        /// Setting a non-blank name also turns the in-memory file output flag on. A blank name
        /// leaves that flag as it was, and a registry value for IsFileOutputEnabled still decides
        /// what the getter returns.
        /// </summary>
        public static string DefaultFileOutputFilename
        {
            get { return LogManager._defaultFileOutputFilename; }
            set
            {
                LogManager._defaultFileOutputFilename = value;
                if (!string.IsNullOrWhiteSpace(_defaultFileOutputFilename))
                {
                    LogManager._isFileOutputEnabled = true;
                }
            }
        }

        public static char FileRecordSeparator
        {
            get { return _fileRecordSeparator; }
        }

        /// <summary>
        /// The registry value, read once at type initialisation, wins whenever present. In that
        /// case the setter has no visible effect on the getter.
        /// </summary>
        public static RollingMode FileRollingMode
        {
            get
            {
                if (_registryOverride_RollingMode.HasValue)
                {
                    return _registryOverride_RollingMode.Value;
                }

                return _rollingMode;
            }
            set { _rollingMode = value; }
        }


        /// <summary>
        /// Same cached registry-first pattern as IsLoggingEnabled, with a 10-second refresh.
        /// </summary>
        public static bool IsInsertingLineBetweenTraces
        {
            get
            {
                if (!_isProblemWithRegistry)
                {
                    try
                    {
                        if ((DateTime.Now - _whenGot_IsInsertingLineBetweenTraces).TotalSeconds > _intervalBetweenRegistryChecks)
                        {
                            _registryOverride_IsInsertingLineBetweenTraces = LogNutRegistry.The.IsInsertingLineBetweenTraces;
                            _whenGot_IsInsertingLineBetweenTraces = DateTime.Now;
                        }

                        // if Registry has a value use it, otherwise fall through to in-memory static value
                        if (_registryOverride_IsInsertingLineBetweenTraces.HasValue)
                        {
                            return _registryOverride_IsInsertingLineBetweenTraces.Value;
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine("Alert! LogManager.IsInsertingLineBetweenTraces had a " + x.GetType() + " trying to access the Registry: " + x.Message);
                        _isProblemWithRegistry = true;
                    }
                }

                return LogManager._isInsertingLineBetweenTraces;
            }
            set { LogManager._isInsertingLineBetweenTraces = value; }
        }

        /// <summary>
        /// Same cached registry-first pattern, with a 10-second refresh. The setter writes only the
        /// in-memory fallback.
        /// </summary>
        public static bool IsInsertingTimestampAtEachProgramRun
        {
            get
            {
                if (!_isProblemWithRegistry)
                {
                    try
                    {
                        if ((DateTime.Now - _whenGot_IsInsertingTimestampAtEachProgramRun).TotalSeconds > _intervalBetweenRegistryChecks)
                        {
                            _registryOverride_IsInsertingTimestampAtEachProgramRun = LogNutRegistry.The.IsInsertingTimestampAtEachProgramRun;
                            _whenGot_IsInsertingTimestampAtEachProgramRun = DateTime.Now;
                        }

                        // if Registry has a value use it, otherwise fall through to in-memory static value
                        if (_registryOverride_IsInsertingTimestampAtEachProgramRun.HasValue)
                        {
                            return _registryOverride_IsInsertingTimestampAtEachProgramRun.Value;
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine("Alert! LogManager.IsInsertingTimestampAtEachProgramRun had a " + x.GetType() + " trying to access the Registry: " + x.Message);
                        _isProblemWithRegistry = true;
                    }
                }

                return LogManager._isInsertingTimestampAtEachProgramRun;
            }
            set { LogManager._isInsertingTimestampAtEachProgramRun = value; }
        }

        /// <summary>
        /// Same cached registry-first pattern, with a 10-second refresh. A registry value hides
        /// whatever the setter stored.
        /// </summary>
        public static bool IsTruncatingAtEachProgramRun
        {
            get
            {
                if (!_isProblemWithRegistry)
                {
                    try
                    {
                        if ((DateTime.Now - _whenGot_IsTruncatingAtEachProgramRun).TotalSeconds > _intervalBetweenRegistryChecks)
                        {
                            _registryOverride_IsTruncatingAtEachProgramRun = LogNutRegistry.The.IsTruncatingAtEachProgramRun;
                            _whenGot_IsTruncatingAtEachProgramRun = DateTime.Now;
                        }

                        // if Registry has a value use it, otherwise fall through to in-memory static value
                        if (_registryOverride_IsTruncatingAtEachProgramRun.HasValue)
                        {
                            return _registryOverride_IsTruncatingAtEachProgramRun.Value;
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine("Alert! LogManager.IsTruncatingAtEachProgramRun had a " + x.GetType() + " trying to access the Registry: " + x.Message);
                        _isProblemWithRegistry = true;
                    }
                }

                return _isTruncatingAtEachProgramRun;
            }
            set { LogManager._isTruncatingAtEachProgramRun = value; }
        }

        /// <summary>
        /// The getter returns the registry value read at type initialisation whenever present,
        /// without the range check the setter applies. For example, the setter stores 1048576 for
        /// 0, stores 500000 as given, and throws for 2000000.
        /// </summary>
        public static uint MaximumFileSize
        {
            get
            {
                if (_registryOverride_MaximumFileSize.HasValue)
                {
                    return _registryOverride_MaximumFileSize.Value;
                }

                return LogManager._maximumFileSize;
            }
            set
            {
                // Zero means "use the limit". Any value above 1048576 (_logFileSizeLimit) is
                // rejected.
                if (value == 0)
                {
                    LogManager._maximumFileSize = LogManager._logFileSizeLimit;
                }
                else if (value <= LogManager._logFileSizeLimit)
                {
                    LogManager._maximumFileSize = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "The limit for LogManager.MaximumFileSize is " + LogManager._logFileSizeLimit);
                }
            }
        }

        /// <summary>
        /// A registry value wins through ??. The setter stores any int without checking it.
        /// </summary>
        public static int MaxSizeRollBackups
        {
            get { return _registryOverride_MaxFileSizeBackups ?? _maxSizeRollBackups; }
            set { _maxSizeRollBackups = value; }
        }

        public static RollPoint TimeRollPoint
        {
            get { return _timeRollPoint; }
            set { _timeRollPoint = value; }
        }

        #endregion static properties

        #endregion Properties

        #region General-purpose static methods

        /// <summary>
        /// Does nothing if the file is missing. Otherwise FileMode.Truncate empties the existing
        /// file, and one marker line with the current timestamp and FileRecordSeparator is written.
        /// Logger.FileLockObject is held so this does not interleave with other code taking that
        /// lock. Any failure is rethrown as an ApplicationException that names the path.
        /// </summary>
        public static void TruncateLogFile(string pathname)
        {
            try
            {
                if (System.IO.File.Exists(pathname))
                {
                    lock (Logger.FileLockObject)
                    {
                        using (System.IO.FileStream fs = new System.IO.FileStream(pathname, System.IO.FileMode.Truncate))
                        {
                            using (System.IO.StreamWriter outputStream = new System.IO.StreamWriter(fs))
                            {
                                var logRecord = "====[" + LogRecord.GetTimeStamp(DateTime.Now, false) + " Content Truncated ]====" + LogManager.FileRecordSeparator;
                                outputStream.WriteLine(logRecord);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                throw (new ApplicationException("attempting to access log file " + pathname, x));
            }
        }

        /// <summary>
        /// Starts from the designer detection done in the static constructor, and can be overridden
        /// at run time to change prefixes.
        /// </summary>
        public static bool IsInDesignMode
        {
            get
            {
                return _isInDesignMode;
            }
            set
            {
                _isInDesignMode = value;
            }
        }

        /// <summary>
        /// Every value goes through the public setters, so only in-memory values are reset.
        /// Registry-backed getters still return registry values where those exist. Setting
        /// DefaultFileOutputFilename already turns file output on, before IsFileOutputEnabled is
        /// set explicitly.
        /// </summary>
        public static void SetToDefaults()
        {
            LogManager.DefaultFileOutputFilename = "K-FrameLog.txt";
            LogManager.DefaultFileOutputFolder = _defaultValueOfDefaultFileOutputFolder;
            LogManager.IsFileOutputEnabled = true;
            LogManager.IsDebugEnabled = true;
            LogManager.IsErrorEnabled = true;
            LogManager.IsFatalEnabled = true;
            LogManager.IsInfoEnabled = true;
            LogManager.IsInsertingLineBetweenTraces = true;
            LogManager.IsInsertingTimestampAtEachProgramRun = true;
            LogManager.IsLoggingEnabled = true;
            LogManager.IsShowingHostInPrefix = false;
            LogManager.IsShowingLevelInPrefix = true;
            LogManager.IsShowingPrefix = true;
            LogManager.IsShowingTimestampInPrefix = true;
            LogManager.IsSystemEventLogOutputEnabled = true;
            LogManager.IsTruncatingAtEachProgramRun = false;
            LogManager.IsWarnEnabled = true;
            // Passing the limit itself gets through the setter's range check without throwing.
            LogManager.MaximumFileSize = LogManager._logFileSizeLimit;
            LogManager.MaxSizeRollBackups = 39;
            LogManager.FileRollingMode = RollingMode.Size;
            LogManager.TimeRollPoint = RollPoint.TopOfDay;
        }

        /// <summary>
        /// Any exception is written to the console and swallowed, so callers never see a failure.
        /// </summary>
        public static void ClearVisualStudioOutputWindow()
        {
            try
            {
                VisualStudioLib.VstClearOutputWindow();
            }
            catch (Exception x)
            {
                Console.WriteLine(x.GetType() + " in LogManager.VstClearOutputWindow: " + x.Message);
            }
        }

        /// <summary>
        /// These two forward straight to the LogNutRegistry singleton and choose which registry
        /// view and hive later reads use.
        /// </summary>
        public static bool IsUsing32BitRegistry
        {
            get
            {
                return LogNutRegistry.The.IsUsing32BitRegistry;
            }
            set
            {
                LogNutRegistry.The.IsUsing32BitRegistry = value;
            }
        }

        public static bool IsUsingRegistryHiveCurrentUser
        {
            get
            {
                return LogNutRegistry.The.IsSpecificToUser;
            }
            set
            {
                LogNutRegistry.The.IsSpecificToUser = value;
            }
        }

        #endregion General-purpose static methods

        #region IDisposable Members

        /// <summary>
        /// Cleanup acts on the static task and token source, so disposing any one instance stops
        /// transmission for the whole process.
        /// </summary>
        public void Dispose()
        {
            Cleanup(true);

            // tell the GC that the Finalize process no longer needs
            // to be run for this object.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        /// <summary>
        /// Enqueues the record under _queueLockObject, then makes sure a SendLogs task exists. The
        /// task is started while the lock is still held, so the new task cannot dequeue until this
        /// method returns. A new task is started whenever the previous one is null or not Running,
        /// such as after it drained the queue and finished.
        /// </summary>
        internal static void AddToLogRecordsToSend(Logger logger, LogRecord logRecord)
        {
            lock (_queueLockObject)
            {
                QueueOfLogRecordsToSend.Enqueue(new LogSendRequest(logger, logRecord));
                try
                {
                    // The source is created on the first queued record, and again on the first one
                    // after Dispose has cancelled it.
                    if (_cancellationTokenSource == null)
                    {
                        _cancellationTokenSource = new CancellationTokenSource();
                        _cancellationToken = _cancellationTokenSource.Token;
                    }

                    if (_logTransmissionTask == null || _logTransmissionTask.Status != TaskStatus.Running)
                    {
                        _logTransmissionTask = Task.Factory.StartNew(() => SendLogs(), _cancellationToken);
                    }
                }
                catch (AggregateException x)
                {
                    // Cancellations are expected after Dispose and are ignored. Any other inner
                    // exception is written to the console.
                    foreach (var innerException in x.InnerExceptions)
                    {
                        if (innerException as TaskCanceledException == null)
                        {
                            Console.WriteLine("in LogManager.AddToLogRecordsToSend, innerException = " + innerException.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backup 0 is the base name itself. Otherwise the number goes in parentheses before the
        /// extension: when the CsLib helpers give app and log for app.log, backup 3 becomes
        /// app(3).log.
        /// </summary>
        public static string FilenameForSizeRollBackup(string baseFileName, int backupNumber)
        {
            if (backupNumber == 0)
            {
                return baseFileName;
            }

            var extension = CsLib.StringLib.FilenameExtensionWithoutPeriod(baseFileName);
            var backupFileName = CsLib.StringLib.FilenameWithoutExtension(baseFileName) + "(" + backupNumber + ")." + extension;
            return backupFileName;
        }

        /// <summary>
        /// Under FirstRunOfProgram, the base name is returned unchanged. Otherwise the folder part
        /// is kept and year_MM, then DD unless TopOfMonth, then HH only for TopOfHour, then _ and
        /// the original name are added. For example, folder\app.txt at month 3, day 5, hour 14 with
        /// TopOfHour gives folder\YYYY_030514_app.txt, and with TopOfDay gives
        /// folder\YYYY_0305_app.txt.
        /// </summary>
        public static string FilenameForTimeRollBackup(string baseFileName, DateTime backupTime)
        {
            var backupFileName = baseFileName;
            if (TimeRollPoint != RollPoint.FirstRunOfProgram)
            {
                // DirectoryInfo is used only to split the path: FullName is the absolute path,
                // resolved against the current directory, and Name is its last part.
                var fileInfo = new System.IO.DirectoryInfo(baseFileName);
                var name = fileInfo.Name;
                // Removing the name from the full path leaves the folder with its trailing
                // separator, so the date text is placed directly before the file name.
                var start = WithoutAtEnd(fileInfo.FullName, name);
                var middle = new StringBuilder();
                middle.Append(start);
                middle.Append(backupTime.Year.ToString());
                middle.Append("_");
                if (backupTime.Month < 10)
                {
                    middle.Append("0" + backupTime.Month.ToString());
                }
                else middle.Append(backupTime.Month.ToString());

                if (TimeRollPoint != RollPoint.TopOfMonth)
                {
                    if (backupTime.Day < 10)
                        middle.Append("0" + backupTime.Day.ToString());
                    else middle.Append(backupTime.Day.ToString());

                    if (TimeRollPoint == RollPoint.TopOfHour)
                    {
                        if (backupTime.Hour < 10)
                            middle.Append("0" + backupTime.Hour.ToString());
                        else middle.Append(backupTime.Hour.ToString());
                    }
                }
                middle.Append("_");
                middle.Append(name);
                backupFileName = middle.ToString();
            }

            return backupFileName;
        }

        #region This-instance methods

        /// <summary>
        /// Builds the timestamp with no space after it, then an optional bracket of host, logger
        /// and level, then the designer marker, then a space. With all parts shown for a Warn
        /// record from host PC1 and logger Net, it gives &lt;when&gt;[PC1/Net-Warn] followed by a
        /// space. Info never shows its level, so the same Info record gives &lt;when&gt;[PC1/Net]
        /// and a space. If no part is shown, the brackets are left out.
        /// </summary>
        public static string GetPrefix(LogRecord logRecord, bool isShowingTimeStamp, bool isShowingSourceHost, bool isShowingLoggerName)
        {
            bool isShowingTheLevel = logRecord.Level != LogRecordLevel.Info && LogManager.IsShowingLevelInPrefix;

            var builder = new StringBuilder();
            if (isShowingTimeStamp)
            { builder.Append(logRecord.When); }

            var prefix = LevelString(logRecord.Level);
            // Blank host or logger values are dropped even when asked for, so no empty segment or
            // stray separator appears.
            bool isShowingHost = isShowingSourceHost && !string.IsNullOrWhiteSpace(logRecord.SourceHost);
            bool isShowingLogger = isShowingLoggerName && !string.IsNullOrWhiteSpace(logRecord.SourceLogger);
            bool isShowingLevel = isShowingTheLevel && !string.IsNullOrEmpty(prefix);
            if (isShowingHost || isShowingLogger || isShowingLevel)
            {
                builder.Append("[");
                if (isShowingHost)
                {
                    builder.Append(logRecord.SourceHost);
                    if (isShowingLogger)
                        builder.Append("/");
                }

                if (isShowingLogger)
                    builder.Append(logRecord.SourceLogger);

                if (isShowingLevel)
                {
                    // The hyphen separates the level only from something before it. A level shown
                    // alone gives [Warn].
                    if (isShowingHost || isShowingLogger)
                        builder.Append("-");
                    builder.Append(prefix);
                }

                builder.Append("]");
            }

            // The marker follows the bracket directly and comes before the trailing space.
            if (LogManager.IsInDesignMode)
            {
                builder.Append(_visualDesignerIndicator);
            }

            builder.Append(" ");
            return builder.ToString();
        }

        /// <summary>
        /// Always gives &lt;when&gt; [Level] with a trailing space, Info included, and ignores the
        /// prefix settings. In design mode the marker comes after that trailing space.
        /// </summary>
        public static string GetPrefix(LogRecord logRecord)
        {
            bool isShowingTheLevel = logRecord.Level != LogRecordLevel.Info && LogManager.IsShowingLevelInPrefix;

            var builder = new StringBuilder();
            builder.Append($"{logRecord.When} [{LevelString(logRecord.Level)}] ");
            if (LogManager.IsInDesignMode)
            {
                builder.Append(_visualDesignerIndicator);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Searches only _theLoggers, never defaultLogger. Names match case-insensitively, so Net
        /// and NET are one logger, and the first match wins. A null list returns false with a null
        /// logger. The only caller holds _loggerListLockObject around the search.
        /// </summary>
        private static Tuple<bool, Logger> HaveLoggerWithName(string name)
        {
            bool result = false;
            Logger theLogger = null;
            if (_theLoggers != null)
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    // Whitespace-only names become the empty name, so they match the logger that
                    // GetLogger made for a blank name.
                    name = "";
                }

                foreach (var logger in _theLoggers)
                {
                    if (logger.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = true;
                        theLogger = logger;
                        break;
                    }
                }
            }

            return new Tuple<bool, Logger>(result, theLogger);
        }

        // This Cleanup method takes a bool parameter that specifies whether Cleanup
        // can reference other objects. Since an object's Finalize method can be run at
        // any time after an object becomes inaccessible (there is no guarantee of a deterministic
        // order in which Finalize methods run), the referenced object(s) may have already
        // been Finalized.
        private void Cleanup(bool isDisposing)
        {
            // be sure Cleanup can be called multiple times
            if (!_isDisposed)
            {
                // Only an explicit Dispose touches the task, because the finalizer passes false.
                // Cancelling makes SendLogs stop before its next record, and the source is then
                // dropped so a later enqueue creates a fresh one.
                if (isDisposing && _logTransmissionTask != null)
                {
                    if (!_logTransmissionTask.IsCompleted)
                    {
                        if (_cancellationTokenSource != null)
                        {
                            _cancellationTokenSource.Cancel();
                            try
                            {
                                // The wait is capped at one second. A task that has not completed
                                // by then is not disposed, since Task.Dispose would throw.
                                _logTransmissionTask.Wait(1000);
                            }
                            catch (AggregateException x)
                            {
                                foreach (var innerException in x.InnerExceptions)
                                {
                                    Console.WriteLine("in LogManager.Cleanup, innerException " + innerException.ToString());
                                }
                            }
                            _cancellationTokenSource = null;
                        }
                    }
                    // The reference is cleared either way, so the next queued record starts a new
                    // task.
                    if (_logTransmissionTask.IsCompleted) _logTransmissionTask.Dispose();
                    _logTransmissionTask = null;
                }
            }

            // Set on the finalizer path too, so a later Cleanup call on this instance does
            // nothing.
            _isDisposed = true;
        }

        #endregion This-instance methods

        #region Dispose related

        /// <summary>
        /// Per instance only. Repeated Dispose on one instance is harmless, but another instance's
        /// Dispose still cancels the shared task.
        /// </summary>
        private bool _isDisposed;

        // a destructor for this class
        ~LogManager()
        {
            // by passing false, the Cleanup method
            // will not execute code that references
            // other classes
            Cleanup(false);
        }

        #endregion Dispose related

        /// <summary>
        /// Info and any value not listed return _infoPrefix.
        /// </summary>
        public static string LevelString(LogRecordLevel level)
        {
            switch (level)
            {
                case LogRecordLevel.Warn: return _warnPrefix;
                case LogRecordLevel.Error: return _errorPrefix;
                case LogRecordLevel.Fatal: return _fatalPrefix;
                case LogRecordLevel.Debug: return _debugPrefix;
                default: return _infoPrefix;
            }
        }

        /// <summary>
        /// Plays regardless of IsAudioOutputEnabled and IsAudioEnabledForDebug, since those flags
        /// are not read here. Info and unlisted levels play nothing.
        /// </summary>
        public static void PlayLoggerSound(LogRecordLevel level)
        {
            switch (level)
            {
                case LogRecordLevel.Debug:
                    CsLib.AudioLib.PlaySoundResource(LogManager._soundResourceForDebug);
                    break;
                case LogRecordLevel.Warn:
                    CsLib.AudioLib.PlaySoundResource(LogManager._soundResourceForWarn);
                    break;
                case LogRecordLevel.Error:
                    CsLib.AudioLib.PlaySoundResource(LogManager._soundResourceForError);
                    break;
                case LogRecordLevel.Fatal:
                    CsLib.AudioLib.PlaySoundResource(LogManager._soundResourceForFatal);
                    break;
                default:
                    break; // no sound
            }
        }

        /// <summary>
        /// Creates the queue on first use. All enqueueing and dequeueing then happens under
        /// _queueLockObject.
        /// </summary>
        private static Queue<LogSendRequest> QueueOfLogRecordsToSend
        {
            get
            {
                if (_queueOfLogRecordsToSend == null)
                {
                    _queueOfLogRecordsToSend = new Queue<LogSendRequest>();
                }

                return _queueOfLogRecordsToSend;
            }
        }

        /// <summary>
        /// Drains the queue until it is empty or cancellation is requested. Each record is sent
        /// while the queue lock is held, so producers wait during SendToLog. Requests with a null
        /// logger are dropped. Any exception ends the loop and sets the in-memory logging flag to
        /// false, though a registry value for IsLoggingEnabled still decides what the getter
        /// reports.
        /// </summary>
        private static void SendLogs()
        {
            try
            {
                while (QueueOfLogRecordsToSend.Count > 0)
                {
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    lock (_queueLockObject)
                    {
                        // The count is checked again here because the loop condition reads it
                        // outside the lock.
                        if (QueueOfLogRecordsToSend.Count > 0)
                        {
                            var sendRequest = QueueOfLogRecordsToSend.Dequeue();
                            var requestingLogger = sendRequest.RequestingLogger;
                            if (requestingLogger != null)
                            {
                                requestingLogger.SendToLog(sendRequest.Record);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Console.WriteLine("in LogManager.SendLogs, " + x.ToString());
                Console.WriteLine("Turning off logging for this run.");
                LogManager._isLoggingEnabled = false;
            }
        }

        /// <summary>
        /// A null or empty suffix, or one the string does not end with, returns the input
        /// unchanged. For example, folder\app.txt with app.txt removed gives folder\. thisString
        /// must not be null when the suffix is non-empty.
        /// </summary>
        public static string WithoutAtEnd(string thisString, string textToRemoveAtEnd)
        {
            if (!string.IsNullOrEmpty(textToRemoveAtEnd))
            {
                int chopCount = textToRemoveAtEnd.Length;
                int completeLength = thisString.Length;
                if (completeLength >= chopCount)
                {
                    // if it ends with the right string, remove it
                    if (thisString.EndsWith(textToRemoveAtEnd))
                    {
                        return thisString.Substring(0, completeLength - chopCount);
                    }
                }
            }

            return thisString;
        }
    }
}
