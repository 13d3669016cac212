/*
 * Exercises the shared registry singleton by writing values under its base key and subkeys,
 * reading them back, and deleting what each test made so later tests find the key empty. The tests
 * cover the typed getters and setters, and nullable settings properties where null removes the
 * value. They also check how the 32-bit and per-user choices move the base path, and the
 * per-logger subkeys under Loggers. Two tests show a logger registering itself when it writes and
 * registry values overriding LogManager's settings inside a fresh AppDomain.
 */
namespace LogNut.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Xunit;

    public class RegistryTests : LogNutTest
    {
        /// <summary>
        /// Every test reads and writes the same singleton, so each test deletes the keys and values
        /// it made before returning.
        /// </summary>
        private readonly LogNutRegistry _registry = LogNutRegistry.The;

        [Fact]
        public void ValuesAreStoredAndReadBackUnderTheBaseKeyAndSubkeys()
        {
            // Subkey paths use backslashes and are relative to BaseKeyPath; calls without a subkey
            // argument work directly under the base key.
            _registry.SetValue("Text", "value", @"Test\Sub");
            _registry.SetValue("Count", 7);
            // 5000000000 is above Int32.MaxValue (2147483647), so it goes through the Int64 setter
            // and getter.
            _registry.SetValueInt64("Big", 5000000000L, "Test");
            _registry.SetValue("Flag", true);
            _registry.SetValue("Other", 2);
            _registry.SetValue("Ratio", 1.5);
            Assert.Equal("value", _registry.GetString("Text", "none", @"Test\Sub"));
            Assert.Equal(7, _registry.GetInteger("Count", 0));
            Assert.Equal(5000000000L, _registry.GetInt64("Big", 0, "Test"));
            Assert.True(_registry.GetBoolean("Flag", false));
            // "Other" was stored as the integer 2, so GetBoolean reads a nonzero integer as true.
            Assert.True(_registry.GetBoolean("Other", false));
            // The double is read back as text, compared with 1.5.ToString() so the decimal
            // separator follows the current culture.
            Assert.Equal(1.5.ToString(), _registry.GetString("Ratio", null));
            Assert.True(_registry.IsValuePresentUnderBasePath("Count"));
            Assert.True(_registry.IsKeyPresentUnderBasePath(@"Test\Sub"));

            _registry.SetValue("Text", " ", @"Test\Sub");
            _registry.SetValue("Flag", false);
            // The single space stored above makes GetString return the default, so blank text
            // reads as absent.
            Assert.Equal("none", _registry.GetString("Text", "none", @"Test\Sub"));
            Assert.False(_registry.GetBoolean("Flag", true));
            Assert.Equal(-3, _registry.GetInteger("Absent", -3));
            Assert.Equal("none", _registry.GetString("Text", "none", "NoSuchKey"));
            // A missing subkey gives null here, not an empty array.
            Assert.Null(_registry.GetSubKeyNames("NoSuchKey"));

            // The leaf subkey goes first; "Test" still holds "Big" and is deleted next.
            _registry.DeleteKey(@"Test\Sub");
            Assert.False(_registry.IsKeyPresentUnderBasePath(@"Test\Sub"));
            _registry.DeleteKey("Test");
            // The base key itself stays, so the values written directly under it are deleted one
            // by one.
            foreach (var name in new[] { "Count", "Flag", "Other", "Ratio" })
            {
                _registry.DeleteValue(name);
            }
        }

        [Fact]
        public void SettingsRoundTripAndNoValueDeletesThem()
        {
            // Null comes last, so the loop ends with the value removed, which the next assertion
            // checks.
            foreach (var value in new bool?[] { true, false, null })
            {
                _registry.IsShowingPrefix = value;
                Assert.Equal(value, _registry.IsShowingPrefix);
            }

            Assert.DoesNotContain("IsShowingPrefix", _registry.GetValueNames());
            // Enum.GetValues walks every RollingMode member, so each must survive a round trip.
            foreach (RollingMode mode in Enum.GetValues(typeof(RollingMode)))
            {
                _registry.FileRollingMode = mode;
                Assert.Equal(mode, _registry.FileRollingMode);
            }

            _registry.SetValue("RollPoint", "topofweek");
            // The lower-case text written with SetValue still reads back as TopOfWeek, so parsing
            // the roll point ignores case.
            Assert.Equal(RollPoint.TopOfWeek, _registry.FileRollPoint);
            // 3000000000 exceeds Int32.MaxValue, so the property must hold a wider type.
            _registry.MaximumFileSize = 3000000000;
            _registry.MaxSizeRollBackups = 4;
            Assert.Equal(3000000000, _registry.MaximumFileSize);
            Assert.Equal(4, _registry.MaxSizeRollBackups);

            _registry.SetValue("DefaultFileOutputFolder", "somewhere");
            // Assigning LogManager's default replaces the "somewhere" written just before, and the
            // property then reads back as an empty string.
            _registry.DefaultFileOutputFolder = LogManager.DefaultValueOfDefaultFileOutputFolder;
            _registry.FileRollingMode = null;
            _registry.FileRollPoint = null;
            _registry.MaximumFileSize = null;
            _registry.MaxSizeRollBackups = null;
            Assert.Equal("", _registry.DefaultFileOutputFolder);
            Assert.Null(_registry.FileRollingMode);
            Assert.Null(_registry.FileRollPoint);
            Assert.Null(_registry.MaximumFileSize);
            Assert.Null(_registry.MaxSizeRollBackups);
        }

        [Fact]
        public void TheHiveAndThe32BitChoiceMoveTheBasePath()
        {
            // The expected path contains the Wow6432Node segment, so the registry starts with its
            // 32-bit choice on.
            Assert.Equal(@"Software\Wow6432Node\IxmeZo\K-FrameMenu\LogNut", _registry.BaseKeyPath);
            _registry.SetValue("Where", "user");
            _registry.IsUsing32BitRegistry = false;
            // Turning the 32-bit choice off drops that segment, so "Where", written under the old
            // path, is no longer found.
            Assert.Equal(@"Software\IxmeZo\K-FrameMenu\LogNut", _registry.BaseKeyPath);
            Assert.Equal("none", _registry.GetString("Where", "none"));
            _registry.IsUsing32BitRegistry = true;
            _registry.IsSpecificToUser = false;
            // With the per-user choice off, the lookup leaves the hive "Where" was written in, so
            // it is missing again until both choices are restored.
            Assert.Equal("none", _registry.GetString("Where", "none"));
            _registry.IsSpecificToUser = true;
            Assert.Equal("user", _registry.GetString("Where", "none"));
            // The delete runs under the same two choices the value was written with, so it reaches
            // the right key.
            _registry.DeleteValue("Where");
        }

        [Fact]
        public void ViewerAndPerLoggerValuesAreKeptAndEditorKeysAreSkipped()
        {
            _registry.ViewerMonitorMethod = 2;
            _registry.ViewingWhatLogger = "orders";
            _registry.SetSourceHostForLogger("billing", "host-a");
            _registry.SetFileOutputPathForLogger("billing", "/logs/billing.txt");
            // Per-logger setters write under Loggers\billing, which the final DeleteKey removes in
            // one call.
            _registry.SetIsWatchingForLogger("billing", true);
            // Mono keeps registry keys as folders and lower-cases the names it makes, so the key the
            // registry editor would make is made as a folder.
            var loggersFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry", "CurrentUser", _registry.BaseKeyPath.ToLowerInvariant().Replace('\\', '/'), "loggers");
            Directory.CreateDirectory(Path.Combine(loggersFolder, "New Key #1"));

            // ViewerMonitorMethod and ViewingWhatLogger are stored as MonitorMethod and
            // CurrentLogger under the Viewer subkey.
            Assert.Equal(2, _registry.GetInteger("MonitorMethod", 0, "Viewer"));
            Assert.Equal("orders", _registry.GetString("CurrentLogger", "", "Viewer"));
            Assert.Equal("host-a", _registry.GetSourceHostForLogger("billing"));
            Assert.Equal("/logs/billing.txt", _registry.GetFileOutputPathForLogger("billing"));
            Assert.True(_registry.GetIsWatchingForLogger("billing"));
            Assert.Contains("billing", _registry.LoggerNames);
            // LoggerNames leaves out the editor-style "New Key #1" while listing real loggers.
            Assert.DoesNotContain("New Key #1", _registry.LoggerNames);
            // The folder is removed by hand because it was made outside the registry API.
            Directory.Delete(Path.Combine(loggersFolder, "New Key #1"));
            _registry.DeleteKey(@"Loggers\billing");
        }

        [Fact]
        public void ANamedLoggerThatWroteIsAddedOnceAndThenRefreshed()
        {
            // NewLogger is synchronous, so Log has written and registered the logger before the
            // next assertions run.
            var logger = NewLogger();
            logger.Log("first");
            var key = @"Loggers\" + logger.Name;
            Assert.Contains(logger.Name, _registry.LoggerNames);
            Assert.Equal(Environment.MachineName, _registry.GetSourceHostForLogger(logger.Name));
            Assert.Equal(logger.FileOutputPath, _registry.GetFileOutputPathForLogger(logger.Name));
            // 1048576 and 39 are the values LogManager has after SetToDefaults in the base
            // constructor.
            Assert.Equal("1048576", _registry.GetString("MaximumFileSize", "", key));
            Assert.Equal("39", _registry.GetString("MaxSizeRollBackups", "", key));
            Assert.Matches("^" + Stamp + "$", _registry.GetString("WhenAdded", "", key));

            LogManager.MaximumFileSize = 2048;
            logger.SourceHostName = "elsewhere";
            logger.FileOutputFilename = "other.log";
            logger.Log("second");
            Assert.Equal("elsewhere", _registry.GetSourceHostForLogger(logger.Name));
            Assert.Equal(logger.FileOutputPath, _registry.GetFileOutputPathForLogger(logger.Name));
            // MaximumFileSize keeps 1048576 even though LogManager now says 2048, while host and
            // path follow the logger, so only some values are refreshed after the first write.
            Assert.Equal("1048576", _registry.GetString("MaximumFileSize", "", key));
            _registry.DeleteKey(key);
        }

        [Fact]
        public void RegistryValuesOverrideLogManagersSettings()
        {
            // The job runs in a new AppDomain, so LogManager starts with the registry values
            // already in place.
            RunInNewProgram(() =>
            {
                var registry = LogNutRegistry.The;
                registry.MaximumFileSize = 500;
                registry.MaxSizeRollBackups = 3;
                registry.FileRollingMode = RollingMode.Roll;
                try
                {
                    LogManager.MaximumFileSize = 900;
                    LogManager.MaxSizeRollBackups = 7;
                    LogManager.FileRollingMode = RollingMode.Date;
                    // 900 was assigned but 500 is read back, so a registry value wins over
                    // assignments to LogManager.
                    Assert.Equal(500u, LogManager.MaximumFileSize);
                    Assert.Equal(3, LogManager.MaxSizeRollBackups);
                    Assert.Equal(RollingMode.Roll, LogManager.FileRollingMode);

                    var before = Flags();
                    registry.IsLoggingEnabled = false;
                    registry.IsFileOutputEnabled = false;
                    registry.IsInsertingLineBetweenTraces = false;
                    registry.IsInsertingTimestampAtEachProgramRun = false;
                    registry.IsTruncatingAtEachProgramRun = true;
                    registry.IsAudioOutputEnabled = true;
                    registry.DefaultFileOutputFolder = Input;
                    // Right after the registry changes, LogManager still reports its earlier
                    // values.
                    Assert.Equal(before, Flags());
                    // The test waits ten and a half seconds for LogManager to pick up the changed
                    // registry values.
                    Thread.Sleep(10500);
                    // The expected text follows the order Flags joins them in, with booleans
                    // printed as True and False.
                    Assert.Equal("False False False False True True " + Input, Flags());
                }
                finally
                {
                    registry.MaximumFileSize = null;
                    registry.MaxSizeRollBackups = null;
                    registry.FileRollingMode = null;
                    foreach (var name in new[] { "IsLoggingEnabled", "IsFileOutputEnabled", "IsInsertingLineBetweenTraces", "IsInsertingTimestampAtEachProgramRun", "IsTruncatingAtEachProgramRun", "IsAudioOutputEnabled", "DefaultFileOutputFolder" })
                    {
                        registry.DeleteValue(name);
                    }
                }
            });
        }

        /// <summary>
        /// Joins six LogManager flags and the output folder with spaces, so one string comparison
        /// checks all seven.
        /// </summary>
        private static string Flags()
        {
            return string.Join(" ", LogManager.IsLoggingEnabled, LogManager.IsFileOutputEnabled, LogManager.IsInsertingLineBetweenTraces, LogManager.IsInsertingTimestampAtEachProgramRun,
                LogManager.IsTruncatingAtEachProgramRun, LogManager.IsAudioOutputEnabled, LogManager.DefaultFileOutputFolder);
        }
    }
}
