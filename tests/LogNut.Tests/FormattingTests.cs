/*
 * Checks the formatting parts of LogManager and LogRecord by calling them and comparing the
 * strings or values they give. The areas covered are record prefixes, level names, time stamps,
 * record text and shortening, and a serializer round trip of a record. It also covers backup file
 * names, and the defaults and limits of the LogManager settings.
 */
namespace LogNut.Tests
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using Xunit;

    public class FormattingTests : LogNutTest
    {
        [Fact]
        public void GetPrefixShowsTheChosenPartsInBracketsAndTheDesignerMark()
        {
            var warn = new LogRecord("message", true, LogRecordLevel.Warn, "host", "orders", false);
            var info = new LogRecord("message", true, LogRecordLevel.Info, "host", "orders", false);
            // The three-flag form puts the time straight before the bracket. The bracket holds
            // host and source joined by a slash, then the level after a dash, and Info leaves the
            // level out.
            Assert.Equal(warn.When + "[host/orders-Warn] ", LogManager.GetPrefix(warn, true, true, true));
            Assert.Equal("[orders-Warn] ", LogManager.GetPrefix(warn, false, false, true));
            Assert.Equal("[host/orders] ", LogManager.GetPrefix(info, false, true, true));
            Assert.Equal(info.When + " ", LogManager.GetPrefix(info, true, false, false));
            // The one-argument form puts a space between the time and the bracket, and shows only
            // the level, Info included.
            Assert.Equal(info.When + " [Info] ", LogManager.GetPrefix(info));

            LogManager.IsShowingLevelInPrefix = false;
            // In design mode a v follows the bracket. The one-argument form still shows the level
            // even though showing the level was switched off.
            LogManager.IsInDesignMode = true;
            Assert.Equal("[host]v ", LogManager.GetPrefix(warn, false, true, false));
            Assert.Equal(warn.When + " [Warn] v", LogManager.GetPrefix(warn));
            LogManager.IsInDesignMode = false;
        }

        [Fact]
        public void LevelsStampsAndRecordsAreWrittenOut()
        {
            Assert.Equal("Debug Info Warn Error Fatal", string.Join(" ", LogManager.LevelString(LogRecordLevel.Debug), LogManager.LevelString(LogRecordLevel.Info),
                LogManager.LevelString(LogRecordLevel.Warn), LogManager.LevelString(LogRecordLevel.Error), LogManager.LevelString(LogRecordLevel.Fatal)));
            // At 7 ms past 9:05:03 the month is unpadded while the day, minutes and seconds are
            // padded. Milliseconds appear as three digits only when asked for and when they are
            // not zero.
            var when = new DateTime(2024, 3, 5, 9, 5, 3, 7);
            Assert.Equal("2024-3-05 9:05:03.007", LogRecord.GetTimeStamp(when, true));
            Assert.Equal("2024-3-05 9:05:03", LogRecord.GetTimeStamp(when, false));
            Assert.Equal("2024-3-05 9:05:03", LogRecord.GetTimeStamp(when.AddMilliseconds(-7), true));

            // Passing false as the second argument keeps no host, so SourceHost is null even
            // though "host" was given.
            var record = new LogRecord("line one\nline two", false, LogRecordLevel.Warn, "host", "orders", false);
            Assert.Null(record.SourceHost);
            // ToString joins the lines with a space and names the level. Once the record is Debug
            // and in design mode, the level shows as V.
            Assert.Equal("LogRecord(Warn,line one line two)", record.ToString());
            record.Level = LogRecordLevel.Debug;
            record.IsInDesignMode = true;
            Assert.Equal("LogRecord(V,line one line two)", record.ToString());
            // A string of 100 x's shortened to 80 becomes 78 x's plus two periods. " xyz "
            // shortened to 2 is trimmed and cut to "xy" with no periods. Null gives an empty
            // string.
            Assert.Equal(new string('x', 78) + "..", record.Shortened(new string('x', 100), 80));
            Assert.Equal("xy", record.Shortened(" xyz ", 2));
            Assert.Equal("", record.Shortened(null, 80));

            // The round trip keeps message, level and time but leaves IsInDesignMode out, so the
            // copy reads false.
            var serializer = new DataContractSerializer(typeof(LogRecord));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, record);
            Assert.DoesNotContain("IsInDesignMode", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            stream.Position = 0;
            var copy = (LogRecord)serializer.ReadObject(stream);
            Assert.Equal(record.Message + record.Level + record.When, copy.Message + copy.Level + copy.When);
            Assert.False(copy.IsInDesignMode);
        }

        [Fact]
        public void BackupNamesAndEndingsFollowTheirRules()
        {
            // A size backup puts its number in parentheses before the extension and keeps the
            // folder. Number 0 gives the path unchanged.
            Assert.Equal(Path.Combine("logs", "a(3).txt"), LogManager.FilenameForSizeRollBackup(Path.Combine("logs", "a.txt"), 3));
            Assert.Equal("a.txt", LogManager.FilenameForSizeRollBackup("a.txt", 0));

            // For this 09:00 time, hour rolls prefix year, month, day and hour to the name. Day
            // and week rolls prefix year, month and day, and month rolls prefix year and month.
            // FirstRunOfProgram leaves the name as it is.
            var when = new DateTime(2024, 3, 5, 9, 0, 0);
            var expected = new[] { "/L/a.txt", "/L/2024_030509_a.txt", "/L/2024_0305_a.txt", "/L/2024_0305_a.txt", "/L/2024_03_a.txt" };
            var points = new[] { RollPoint.FirstRunOfProgram, RollPoint.TopOfHour, RollPoint.TopOfDay, RollPoint.TopOfWeek, RollPoint.TopOfMonth };
            for (int i = 0; i < points.Length; i++)
            {
                LogManager.TimeRollPoint = points[i];
                Assert.Equal(expected[i], LogManager.FilenameForTimeRollBackup("/L/a.txt", when));
            }

            // An ending is removed only on an exact, case-sensitive match. A null ending leaves
            // the name alone.
            Assert.Equal("name", LogManager.WithoutAtEnd("name.txt", ".txt"));
            Assert.Equal("name.txt", LogManager.WithoutAtEnd("name.txt", ".TXT"));
            Assert.Equal("name.txt", LogManager.WithoutAtEnd("name.txt", null));
        }

        [Fact]
        public void SetToDefaultsReturnsEverySettingToItsDefault()
        {
            // Every setting is moved off its default first, so each assertion after SetToDefaults
            // shows a value that was restored.
            LogManager.DefaultFileOutputFilename = "other.log";
            LogManager.MaxSizeRollBackups = 5;
            LogManager.MaximumFileSize = 100;
            LogManager.FileRollingMode = RollingMode.Date;
            LogManager.TimeRollPoint = RollPoint.TopOfHour;
            LogManager.IsFileOutputEnabled = false;
            LogManager.IsDebugEnabled = LogManager.IsErrorEnabled = LogManager.IsFatalEnabled = LogManager.IsInfoEnabled = LogManager.IsWarnEnabled = false;
            LogManager.IsInsertingLineBetweenTraces = LogManager.IsInsertingTimestampAtEachProgramRun = LogManager.IsLoggingEnabled = false;
            LogManager.IsShowingLevelInPrefix = LogManager.IsShowingPrefix = LogManager.IsShowingTimestampInPrefix = LogManager.IsSystemEventLogOutputEnabled = false;
            LogManager.IsShowingHostInPrefix = LogManager.IsTruncatingAtEachProgramRun = true;
            LogManager.SetToDefaults();

            // The defaults are that folder and file name, 39 backups, a 1 MB size limit, Size
            // rolling and TopOfDay. Every flag is on except showing the host and truncating at
            // each run.
            Assert.Equal(@"C:\K-FrameLog K-FrameLog.txt 39 1048576 Size TopOfDay", string.Join(" ", LogManager.DefaultFileOutputFolder, LogManager.DefaultFileOutputFilename,
                LogManager.MaxSizeRollBackups, LogManager.MaximumFileSize, LogManager.FileRollingMode, LogManager.TimeRollPoint));
            Assert.True(LogManager.IsFileOutputEnabled && LogManager.IsDebugEnabled && LogManager.IsErrorEnabled && LogManager.IsFatalEnabled && LogManager.IsInfoEnabled && LogManager.IsWarnEnabled);
            Assert.True(LogManager.IsInsertingLineBetweenTraces && LogManager.IsInsertingTimestampAtEachProgramRun && LogManager.IsLoggingEnabled);
            Assert.True(LogManager.IsShowingLevelInPrefix && LogManager.IsShowingPrefix && LogManager.IsShowingTimestampInPrefix && LogManager.IsSystemEventLogOutputEnabled);
            Assert.False(LogManager.IsShowingHostInPrefix || LogManager.IsTruncatingAtEachProgramRun);
        }

        [Fact]
        public void SettingsKeepTheirLimits()
        {
            // 1048576 bytes (1 MB) is the ceiling. One byte more throws, with a message naming the
            // limit, and 0 is taken to mean the ceiling.
            var x = Assert.Throws<ArgumentOutOfRangeException>(() => LogManager.MaximumFileSize = 1048577);
            Assert.Contains("The limit for LogManager.MaximumFileSize is 1048576", x.Message);
            LogManager.MaximumFileSize = 0;
            Assert.Equal(1048576u, LogManager.MaximumFileSize);

            LogManager.IsFileOutputEnabled = false;
            // A blank default file name turns file output off, and a real name turns it back on.
            LogManager.DefaultFileOutputFilename = " ";
            Assert.False(LogManager.IsFileOutputEnabled);
            LogManager.DefaultFileOutputFilename = "a.log";
            Assert.True(LogManager.IsFileOutputEnabled);
        }
    }
}
