/*
 * Checks the Logger front end through its console and file output. It covers how GetLogger names
 * and reuses loggers, and the text each level method and overload writes. It also covers the
 * static LogManager calls that go through the default logger, and which logger and LogManager
 * switches let a record reach each output. The last parts cover elapsed-time records and carrying
 * on after a failed file write. Console text is read through ConsoleRecords and ConsoleText.
 */
namespace LogNut.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Markup;
    using Xunit;

    public class LoggerTests : LogNutTest
    {
        [Fact]
        public void GetLoggerReusesLoggersWhateverTheCaseAndKeepsTheDefaultApart()
        {
            RunInNewProgram(() =>
            {
                // Names match without regard to case. While Orders is the only logger, a blank
                // name returns it too.
                var only = LogManager.GetLogger("Orders");
                Assert.Same(only, LogManager.GetLogger("ORDERS"));
                Assert.Same(only, LogManager.GetLogger(" "));

                LogManager.GetLogger("Billing");
                // Once a second name exists, a blank name gets its own logger with an empty name.
                // That logger is shared with "" but kept apart from the parameterless default
                // logger.
                var unnamed = LogManager.GetLogger(" ");
                Assert.Equal("", unnamed.Name);
                Assert.Same(unnamed, LogManager.GetLogger(""));
                Assert.NotSame(unnamed, LogManager.GetLogger());
                Assert.Same(LogManager.GetLogger(), LogManager.GetLogger());
            });
        }

        [Fact]
        public void EachLevelAndOverloadWritesTimeStampLevelAndMessageToTheConsole()
        {
            var logger = NewLogger();
            logger.Log("plain");
            logger.Log("{0} and {1}", 1, 2);
            logger.Debug("debug");
            logger.InfoFormat("{0} of {1}", 3, 4);
            // The expected lines show an exception appended after a comma as type and message. A
            // XamlParseException also adds its inner exception.
            logger.Info("info", new Exception("minor"));
            logger.WarnFormat("{0} left", 5);
            logger.Error("failed", new InvalidOperationException("bad state"));
            logger.Error("window", new XamlParseException());
            logger.ErrorFormat("code {0}", 6);
            logger.Fatal("fatal", new Exception("gone"));
            // LogException puts the exception first and the context after it, each followed by a
            // comma. A type outside System shows its full name.
            logger.LogException("reading", new IOException("disk"));
            logger.LogException(new ArgumentException("arg"));
            logger.LogException(new LogNutException("own"));

            Assert.Equal(new[]
            {
                "[Info] plain", "[Info] 1 and 2", "[Debug] debug", "[Info] 3 of 4", "[Info] info, Exception: minor",
                "[Warn] 5 left", "[Error] failed, System.InvalidOperationException: bad state",
                "[Error] window, XamlParseException, InnerException: ", "[Error] code 6", "[Fatal] fatal, Exception: gone",
                "[Error] IOException: disk, reading, ", "[Error] ArgumentException: arg, ", "[Error] LogNut.Tests.LogNutException: own, "
            }, ConsoleRecords());
        }

        [Fact]
        public void LogManagersStaticMethodsGoThroughTheDefaultLogger()
        {
            // This is set back afterwards because GetLogger() hands out the same default logger
            // every time.
            LogManager.GetLogger().IsAsynchronous = false;
            LogManager.Log("info");
            LogManager.LogDebug("debug");
            LogManager.Warn("warn");
            LogManager.LogError("error");
            LogManager.LogFatal("fatal");
            LogManager.LogException(new ArgumentException("arg"));
            LogManager.LogException("context", new ArgumentException("arg"));
            LogManager.GetLogger().IsAsynchronous = true;

            var expected = new[] { "info", "debug", "warn", "error", "fatal", "ArgumentException: arg,", "ArgumentException: arg, context," };
            Assert.Equal(expected, Messages(LogManager.GetLogger().FileOutputPath));
            // The fifth console record shows LogFatal logging at Fatal level.
            Assert.Equal("[Fatal] fatal", ConsoleRecords()[4]);
        }

        [Fact]
        public void ARecordPassesOnlyWhenTheLoggerAndLogManagerAllowIt()
        {
            var logger = NewLogger();
            // Each step turns one switch off and logs once. The logger's Warn flag and the
            // manager's Debug flag stay off afterwards.
            logger.IsEnabled = false;
            logger.Fatal("logger off");
            logger.IsEnabled = true;
            LogManager.IsLoggingEnabled = false;
            logger.Fatal("logging off");
            LogManager.IsLoggingEnabled = true;
            logger.IsWarnEnabled = false;
            logger.Warn("logger's warn off");
            LogManager.IsDebugEnabled = false;
            logger.Debug("debug off");
            LogManager.IsInfoEnabled = false;
            logger.Log("info off");
            LogManager.IsInfoEnabled = true;
            // File output off, on the logger or on LogManager, still lets the record reach the
            // console. Setting the logger's flag to null hands the choice back to LogManager.
            logger.IsFileOutputEnabled = false;
            logger.Log("logger's file off");
            logger.IsFileOutputEnabled = null;
            LogManager.IsFileOutputEnabled = false;
            logger.Log("file off");
            LogManager.IsFileOutputEnabled = true;
            logger.IsConsoleOutputEnabled = false;
            logger.Error("console off");

            // Of eight records, two reach only the console and one only the file, so each switch
            // acts on its own output.
            Assert.Equal(new[] { "[Info] logger's file off", "[Info] file off" }, ConsoleRecords());
            Assert.Equal(new[] { "console off" }, Messages(logger.FileOutputPath));
        }

        [Fact]
        public void LogElapsedTimeShowsMillisecondsSecondsOrATimeOfDay()
        {
            var logger = NewLogger();
            // With no reference time set, the call only writes an instruction, which becomes the
            // first console record.
            logger.LogElapsedTime("no reference");
            Assert.Contains("You need to call method Logger.SetTimeReference", ConsoleText);

            logger.SetTimeReference();
            logger.LogElapsedTime("quick");
            Thread.Sleep(1050);
            logger.LogElapsedTime("slow");
            // The private reference is backdated by 90.5 s. Under a second shows milliseconds,
            // about one second shows seconds to three decimals, and here the form is hours,
            // minutes and seconds.
            typeof(Logger).GetField("_timeStamp", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(logger, DateTime.Now.AddSeconds(-90.5));
            logger.LogElapsedTime();

            var records = ConsoleRecords();
            Assert.Equal(4, records.Length);
            Assert.Matches(@"^\[Info\] quick :  Elapsed Time is \d+ milliseconds$", records[1]);
            Assert.Matches(@"^\[Info\] slow :  Elapsed Time is 1\.\d{3} seconds$", records[2]);
            Assert.Matches(@"^\[Info\]  :  Elapsed Time is 00:01:30\.\d{3}$", records[3]);
        }

        [Fact]
        public void AFailedFileWriteIsReportedAndLoggingGoesOn()
        {
            var errors = new StringWriter();
            var originalErrors = Console.Error;
            Console.SetError(errors);
            try
            {
                var logger = NewLogger();
                // A file name that is an existing folder makes the write fail. The failure is
                // reported on the console and standard error, and the next record with a proper
                // name still reaches its file.
                logger.FileOutputFolder = Folder;
                logger.FileOutputFilename = "a folder";
                Directory.CreateDirectory(Path.Combine(Folder, "a folder"));
                logger.Log("lost");
                logger.FileOutputFilename = "kept.log";
                logger.Log("kept");

                Assert.Contains(" in attempting to write to log file " + Path.Combine(Folder, "a folder"), ConsoleText);
                Assert.StartsWith("LogNut issue: Unable to write to the log file.", errors.ToString());
                Assert.Equal(new[] { "kept" }, Messages(Path.Combine(Folder, "kept.log")));
            }
            finally
            {
                // Standard error is process-wide, so it is restored even when an assertion fails.
                Console.SetError(originalErrors);
            }
        }

        [Fact]
        public void ClearVisualStudioOutputWindowReachesVisualStudio()
        {
            LogManager.ClearVisualStudioOutputWindow();

            Assert.Equal("There is no Visual Studio output window to clear.\n", ConsoleText);
        }
    }

    /// <summary>
    /// It lives outside the System namespace, so the logged text shows its full name.
    /// </summary>
    public class LogNutException : Exception
    {
        public LogNutException(string message) : base(message)
        {
        }
    }
}
