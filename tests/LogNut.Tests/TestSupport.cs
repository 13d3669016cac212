/*
 * Base class that gives every test a clean LogManager, a log folder of its own and a captured
 * console. xUnit builds a new instance for each test, so the constructor runs before each test and
 * Dispose after it. The constructor clears the registry base key once per AppDomain, resets
 * LogManager and redirects Console. Helpers parse console and file output, poll for a condition,
 * and run a job in a separate AppDomain, passing the folder in and failures out through SetData
 * and GetData. Parallel runs are turned off because tests share Console, LogManager's static state
 * and the registry.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogNut.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Gives each test LogManager's defaults, a log folder of its own and the console's output.
    /// </summary>
    public abstract class LogNutTest : IDisposable
    {
        /// <summary>
        /// Matches a four-digit year, a one- or two-digit month and hour, and two-digit day,
        /// minutes and seconds.
        /// </summary>
        protected const string Stamp = @"\d{4}-\d{1,2}-\d{2} \d{1,2}:\d{2}:\d{2}";
        private readonly StringWriter _console = new StringWriter();
        /// <summary>
        /// Captured before the constructor redirects Console, so Dispose can restore it.
        /// </summary>
        private readonly TextWriter _originalConsole = Console.Out;

        /// <summary>
        /// Static, so the registry is cleared only by the first test constructed in this AppDomain.
        /// </summary>
        private static bool _isRegistryCleared;

        protected LogNutTest()
        {
            if (!_isRegistryCleared)
            {
                // Values left by an earlier run would override LogManager's settings.
                _isRegistryCleared = true;
                // Passing false means a missing key raises no exception.
                Registry.CurrentUser.DeleteSubKeyTree(LogNutRegistry.The.BaseKeyPath, false);
            }

            // The "N" format gives 32 hex digits without hyphens; the folder is only created when
            // something needs it.
            Folder = Path.Combine(Path.GetTempPath(), "LogNutTests", Guid.NewGuid().ToString("N"));
            LogManager.SetToDefaults();
            LogManager.DefaultFileOutputFolder = Folder;
            LogManager.IsInsertingTimestampAtEachProgramRun = false;
            LogManager.IsAudioOutputEnabled = false;
            // Synchronized, since loggers may write to the console from other threads.
            Console.SetOut(TextWriter.Synchronized(_console));
        }

        protected string Folder { get; private set; }

        protected string ConsoleText
        {
            get { return _console.ToString(); }
        }

        /// <summary>
        /// The records on the console, each without its time stamp.
        /// </summary>
        protected string[] ConsoleRecords()
        {
            // A line that doesn't start with a stamp yields an empty string, because the unmatched
            // group is empty.
            return ConsoleText.Split('\n').Where(line => line != "").Select(line => Regex.Match(line, "^" + Stamp + " (.*)$").Groups[1].Value).ToArray();
        }

        protected static Logger NewLogger()
        {
            // A fresh GUID name keeps tests from sharing a logger; turning off asynchronous mode
            // makes Log write before it returns.
            var logger = LogManager.GetLogger(Guid.NewGuid().ToString("N"));
            logger.IsAsynchronous = false;
            return logger;
        }

        /// <summary>
        /// The messages of the records in a log file, without the run header and the prefix.
        /// </summary>
        protected static string[] Messages(string path)
        {
            if (!File.Exists(path))
            {
                return new string[0];
            }

            // The first replace strips the run header line containing "Log Start" and the
            // whitespace after it; the second strips the stamp and the bracketed word.
            return File.ReadAllText(path).Split(LogManager.FileRecordSeparator).Select(record => record.Trim())
                .Where(record => record != "").Select(record => Regex.Replace(Regex.Replace(record, "^.*Log Start.*\n\\s*", ""), "^" + Stamp + @" \[\w+\] ", "")).ToArray();
        }

        protected static void WaitFor(Func<bool> condition)
        {
            // Checks up to 100 times, 100 ms apart (about 10 seconds), then asserts once more so a
            // timeout fails the test.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(condition());
        }

        /// <summary>
        /// Runs the job as a new program would, with LogManager's state fresh; the job reads the
        /// folder from Input.
        /// </summary>
        protected void RunInNewProgram(CrossAppDomainDelegate job)
        {
            Directory.CreateDirectory(Folder);
            // Reuses the current setup information so the new domain loads the same assemblies.
            var domain = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("input", Folder);
                domain.SetData("job", job);
                domain.DoCallBack(RunJob);
                // A null failure means the job finished; otherwise the exception text becomes the
                // assertion message.
                var failure = (string)domain.GetData("failure");
                Assert.True(failure == null, failure);
            }
            finally
            {
                // Unloading in finally drops the domain's LogManager state even after a failure.
                AppDomain.Unload(domain);
            }
        }

        private static void RunJob()
        {
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("job"))();
            }
            catch (Exception x)
            {
                // The exception is stored as text, and the caller reads it back with GetData after
                // DoCallBack returns.
                AppDomain.CurrentDomain.SetData("failure", x.ToString());
            }
        }

        protected static string Input
        {
            // Set only inside the domain RunInNewProgram creates, so elsewhere it is null.
            get { return (string)AppDomain.CurrentDomain.GetData("input"); }
        }

        public void Dispose()
        {
            Console.SetOut(_originalConsole);
            // The folder exists only if a test or RunInNewProgram created it.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
