/*
 * Checks how loggers put records into log files by writing real files and reading their messages
 * back. It covers several behaviours: queued records keep their order, disposing the manager stops
 * the sender, and the file gets a run header, prefix and record mark. It also covers how size,
 * date and roll modes move or restart the file. Tests that set the output folder or process-wide
 * flags for a fresh run do so inside RunInNewProgram. The others use a logger from NewLogger.
 */
namespace LogNut.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Xunit;

    public class FileOutputTests : LogNutTest
    {
        [Fact]
        public void QueuedRecordsReachTheFileInOrder()
        {
            // A name no other test uses gives a logger of its own. It stays asynchronous here, so
            // its records are queued rather than written at once.
            var logger = LogManager.GetLogger(Guid.NewGuid().ToString("N"));
            var expected = Enumerable.Range(0, 50).Select(i => "record " + i).ToArray();
            foreach (var message in expected)
            {
                logger.Log(message);
            }

            // The writes land after Log returns, so the test waits until all 50 are in the file
            // before it compares their order.
            WaitFor(() => Messages(logger.FileOutputPath).Length == 50);
            Assert.Equal(expected, Messages(logger.FileOutputPath));
        }

        [Fact]
        public void DisposeStopsTheSender()
        {
            RunInNewProgram(() =>
            {
                LogManager.DefaultFileOutputFolder = Input;
                var logger = LogManager.GetLogger("Busy");
                logger.IsConsoleOutputEnabled = false;
                // With 3000 records queued, the test expects the sender to fall short of writing
                // them all before the manager is disposed.
                for (int i = 0; i < 3000; i++)
                {
                    logger.Log("record " + i);
                }

                // A fresh LogManager instance is disposed, not one the logger came from, yet the
                // sender serving this logger is expected to stop.
                new LogManager().Dispose();
                // A sender that was waiting for the queue may still write the record it took.
                Thread.Sleep(300);
                // The count taken after the grace pause is treated as final. A further 500 ms must
                // add no records.
                var written = Messages(logger.FileOutputPath).Length;
                Thread.Sleep(500);
                Assert.Equal(written, Messages(logger.FileOutputPath).Length);
                Assert.True(written < 3000);
            });
        }

        [Fact]
        public void TheFileGetsTheRunHeaderOnceABlankLineBetweenTracesThePrefixAndTheRecordMark()
        {
            RunInNewProgram(() =>
            {
                // Neither folder level exists yet, so the first write has to create the whole
                // path.
                var folder = Path.Combine(Input, "new", "folder");
                LogManager.DefaultFileOutputFolder = folder;
                var logger = LogManager.GetLogger("Writer");
                // Synchronous writes let the file be read straight after each call.
                logger.IsAsynchronous = false;
                logger.Log("one");
                logger.Warn("two");
                // The file should start with a blank line, then the weekday and stamp inside the
                // run header, then a blank line. Each record follows as stamp, [Level] and message
                // ending in ¶, with a blank line between records, because that flag is on by
                // default.
                Assert.Matches("^\n\\w+day, " + Stamp + " ----------\\[ K-Frame Menu Log Start \\]----------\n\n" + Stamp + " \\[Info\\] one¶\n\n" + Stamp + " \\[Warn\\] two¶\n$", File.ReadAllText(Path.Combine(folder, "K-FrameLog.txt")));

                // With the prefix and blank lines off, only message, mark and newline remain. The
                // header is expected once per run, so own.log has none.
                LogManager.IsShowingPrefix = false;
                LogManager.IsInsertingLineBetweenTraces = false;
                logger.FileOutputFolder = Input;
                logger.FileOutputFilename = "own.log";
                logger.Log("three");
                logger.Log("four");
                Assert.Equal("three¶\nfour¶\n", File.ReadAllText(Path.Combine(Input, "own.log")));
            });
        }

        [Fact]
        public void SizeRollingMovesTheFileToNumberedBackupsAndDropsTheOldest()
        {
            var logger = NewLogger();
            var path = logger.FileOutputPath;
            // Each record is longer than 15 bytes, so the next write moves the file into a backup.
            // Backups fill from 1 upward. With both taken, the one at 1 is dropped and the other
            // moves down. That leaves backup 1 holding record 2, backup 2 holding record 3, and
            // the file holding record 4.
            LogManager.MaximumFileSize = 15;
            LogManager.MaxSizeRollBackups = 2;
            for (int i = 1; i <= 4; i++)
            {
                logger.Log("record " + i);
            }

            Assert.Equal(new[] { "record 2" }, Messages(LogManager.FilenameForSizeRollBackup(path, 1)));
            Assert.Equal(new[] { "record 3" }, Messages(LogManager.FilenameForSizeRollBackup(path, 2)));
            Assert.Equal(new[] { "record 4" }, Messages(path));

            // With no backups allowed, the oversized file is started anew with record 5. The
            // existing backups are left untouched, as the later check of backup 2 shows.
            LogManager.MaxSizeRollBackups = 0;
            logger.Log("record 5");
            Assert.Equal(new[] { "record 5" }, Messages(path));

            // A size of 0 sets the 1 MB ceiling, so records 6 and 7 append. Roll mode restarts
            // only a file left by an earlier run, as the new run below shows.
            LogManager.MaximumFileSize = 0;
            LogManager.FileRollingMode = RollingMode.Roll;
            logger.Log("record 6");
            logger.Log("record 7");
            Assert.Equal(new[] { "record 5", "record 6", "record 7" }, Messages(path));
            Assert.Equal(new[] { "record 3" }, Messages(LogManager.FilenameForSizeRollBackup(path, 2)));

            RunInNewProgram(() =>
            {
                LogManager.FileRollingMode = RollingMode.Roll;
                var rolled = LogManager.GetLogger("Rolled");
                rolled.IsAsynchronous = false;
                rolled.FileOutputFolder = Input;
                // This content comes from an earlier run. The first write of this run is expected
                // to replace it.
                File.WriteAllText(rolled.FileOutputPath, "earlier run¶\n");
                rolled.Log("first");
                rolled.Log("second");
                Assert.Equal(new[] { "first", "second" }, Messages(rolled.FileOutputPath));
            });
        }

        [Fact]
        public void DateRollingStartsANewFileInEachNewPeriod()
        {
            var logger = NewLogger();
            var path = logger.FileOutputPath;
            // Each pass sets a roll point and backdates the file by 40·(i+1) days and an hour, so
            // the file lies in an earlier hour, day, week and month. For example, pass 0 goes 40
            // days and 1 hour back. The next write is then expected to move the file to a backup
            // named from that time.
            LogManager.FileRollingMode = RollingMode.Date;
            var points = new[] { RollPoint.TopOfHour, RollPoint.TopOfDay, RollPoint.TopOfWeek, RollPoint.TopOfMonth };
            for (int i = 0; i < points.Length; i++)
            {
                File.Delete(path);
                LogManager.TimeRollPoint = points[i];
                logger.Log("old");
                var lastWrite = DateTime.Now.AddDays(-40 * (i + 1)).AddHours(-1);
                File.SetLastWriteTime(path, lastWrite);
                logger.Log("new");

                Assert.Equal(new[] { "new" }, Messages(path));
                Assert.Equal(new[] { "old" }, Messages(LogManager.FilenameForTimeRollBackup(path, lastWrite)));

                // The calendar repeats after 28 years: the same hour, day, week and month.
                var yearsAgo = DateTime.Now.AddYears(-28);
                File.SetLastWriteTime(path, yearsAgo);
                logger.Log("newer");
                Assert.Equal(new[] { "newer" }, Messages(path));
                // The backup name comes from the file's last-write time, so the 28-year-old stamp
                // names a backup separate from the first one.
                Assert.Equal(new[] { "new" }, Messages(LogManager.FilenameForTimeRollBackup(path, yearsAgo)));
                // Removing it stops a later pass whose name format and yearsAgo coincide from
                // finding it already there.
                File.Delete(LogManager.FilenameForTimeRollBackup(path, yearsAgo));
            }

            // FirstRunOfProgram keeps the file's own name for a time backup. A file 40 days old
            // therefore just gains the new record.
            LogManager.TimeRollPoint = RollPoint.FirstRunOfProgram;
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-40));
            logger.Log("same file");
            Assert.Equal(new[] { "newer", "same file" }, Messages(path));
        }

        [Fact]
        public void TruncateLogFileLeavesOneMarkerLine()
        {
            var logger = NewLogger();
            logger.Log("gone");
            // Truncating leaves one line: the stamp inside a Content Truncated banner, followed by
            // the record mark.
            logger.TruncateLogFile();

            Assert.Matches("^====\\[" + Stamp + " Content Truncated \\]====¶\n$", File.ReadAllText(logger.FileOutputPath));
        }

        [Fact]
        public void TruncatingAtEachProgramRunCutsOnlyAnExistingFoldersFileAndOnlyOnce()
        {
            RunInNewProgram(() =>
            {
                // The file already exists when the run's first record is written. It is therefore
                // cut to the marker line, and later records append below it.
                LogManager.IsTruncatingAtEachProgramRun = true;
                var logger = LogManager.GetLogger("Old");
                logger.IsAsynchronous = false;
                logger.FileOutputFolder = Input;
                File.WriteAllText(logger.FileOutputPath, "earlier run¶\n");
                logger.Log("first");
                logger.Log("second");
                Assert.Contains("Content Truncated", Messages(logger.FileOutputPath)[0]);
                Assert.Equal(new[] { "first", "second" }, Messages(logger.FileOutputPath).Skip(1));
            });
            // A folder that does not exist yet holds no file to cut, so no marker line appears.
            RunInNewProgram(() =>
            {
                LogManager.IsTruncatingAtEachProgramRun = true;
                var logger = LogManager.GetLogger("Fresh");
                logger.IsAsynchronous = false;
                logger.FileOutputFolder = Path.Combine(Input, "fresh");
                logger.Log("first");
                logger.Log("second");
                Assert.Equal(new[] { "first", "second" }, Messages(logger.FileOutputPath));
            });
        }
    }
}
