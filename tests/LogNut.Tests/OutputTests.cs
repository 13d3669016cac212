/*
 * Checks the outputs other than console and file: event log entries, records sent over a named
 * pipe, sounds for each level, and the names a host application supplies. Each test turns one
 * output on and logs at several levels, then reads back what that output received. Event log
 * entries are read from Mono's local event log folder, pipe lines through a reader task, and
 * played sounds from stream positions. Host names come from an Application subclass.
 */
namespace LogNut.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using CsLib;
    using Xunit;

    public class OutputTests : LogNutTest
    {
        [Fact]
        public void EachLevelBecomesAnEventLogEntryOfItsType()
        {
            // The finally block clears this setting, so later tests see the default event log
            // again.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "events"));
            try
            {
                var logger = NewLogger();
                logger.IsSystemEventLogOutputEnabled = true;
                logger.Log("info");
                logger.Debug("debug");
                logger.Warn("warn");
                logger.Error("error");
                logger.Fatal("fatal");
                // The manager's switch stops entries even though the logger's own switch is on, so
                // "not sent" is absent.
                LogManager.IsSystemEventLogOutputEnabled = false;
                logger.Log("not sent");

                var entries = new EventLog("Application").Entries.Cast<EventLogEntry>().Where(entry => entry.Source == logger.Name);
                // Entries are found by the logger's name as their source. Debug maps to
                // Information and Fatal to Error.
                Assert.Equal(new[] { "Information info", "Information debug", "Warning warn", "Error error", "Error fatal" }, entries.Select(entry => entry.EntryType + " " + entry.Message));
                Assert.Equal("LogNut", LogManager.GetLogger().SystemEventLogSourceName);
                Assert.Throws<ArgumentException>(() => logger.SendToWindowsEventLog(" ", EventLogEntryType.Information));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }

        [Fact]
        public async Task EachRecordReachesItsOwnReaderOfThePipe()
        {
            // Each record is expected on a new connection, so the reader connects once per line.
            var reader = Task.Run(() =>
            {
                var lines = new List<string>();
                for (int i = 0; i < 2; i++)
                {
                    // Under Mono a reader that connects before the next record's pipe is made
                    // reaches the old one, so it gives the logger time to make it.
                    System.Threading.Thread.Sleep(500);
                    using (var client = new NamedPipeClientStream(".", "LogNut", PipeDirection.In))
                    {
                        client.Connect(5000);
                        lines.Add(new StreamReader(client).ReadLine());
                    }
                }

                return lines;
            });
            var logger = NewLogger();
            logger.IsNamedPipeOutputEnabled = true;
            logger.Log("first");
            logger.Warn("second");

            // This fails after 10 s instead of hanging if the reader never finishes.
            Assert.Same(reader, await Task.WhenAny(reader, Task.Delay(10000)));
            Assert.Equal(new[] { "first", "second" }, await reader);
            Assert.Throws<ArgumentException>(() => logger.SendToNamedPipe(""));
        }

        [Fact]
        public void EachLevelButInfoPlaysItsOwnSound()
        {
            var alsaConfig = Path.Combine(Folder, "asound.conf");
            Directory.CreateDirectory(Folder);
            // The ALSA default device is set to null, so sounds play through to the end without
            // sound hardware.
            File.WriteAllText(alsaConfig, "</usr/share/alsa/alsa.conf>\npcm.!default { type null }\n");
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", alsaConfig);
            var levels = new[] { LogRecordLevel.Debug, LogRecordLevel.Warn, LogRecordLevel.Error, LogRecordLevel.Fatal };
            // The private static stream LogManager holds for each level is looked up by its field
            // name.
            var sounds = levels.Select(level => (UnmanagedMemoryStream)typeof(LogManager).GetField("_soundResourceFor" + level, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ToArray();
            var logger = NewLogger();
            logger.IsConsoleOutputEnabled = false;
            logger.IsFileOutputEnabled = false;
            LogManager.IsAudioOutputEnabled = true;
            var logs = new Action<string>[] { logger.Debug, logger.Warn, logger.Error, logger.Fatal };
            // Pass -1 logs at Info, and passes 0 to 3 log at one level each. Every stream starts
            // at position 1, so only a played stream moves: none for Info, and just level i
            // otherwise.
            for (int i = -1; i < logs.Length; i++)
            {
                foreach (var sound in sounds)
                {
                    sound.Position = 1;
                }

                if (i < 0)
                {
                    logger.Log("no sound");
                    System.Threading.Thread.Sleep(300);
                }
                else
                {
                    logs[i]("sound");
                    // Playing rewinds to 0 and reads through, so reaching the end shows the sound
                    // played.
                    WaitFor(() => sounds[i].Position == sounds[i].Length);
                }

                Assert.Equal(levels.Where((level, k) => k == i), levels.Where((level, k) => sounds[k].Position != 1));
            }

            sounds[1].Position = 1;
            // The logger's off switch wins over LogManager's on, so the Warn stream stays at 1.
            logger.IsAudioOutputEnabled = false;
            logger.Warn("muted");
            System.Threading.Thread.Sleep(300);
            Assert.Equal(1, sounds[1].Position);
            Assert.Equal(new[] { "Moog01.wav", "DrumHit2.wav", "DrumHit.wav", "BreakingGlass.wav" }, levels.Select(LogManager.SoundFileFor));
            // Info has no sound file, so its name is empty.
            Assert.Equal("", LogManager.SoundFileFor(LogRecordLevel.Info));
        }

        [Fact]
        public void TheHostApplicationNamesTheEventSourceAndTheFailedWriteNotice()
        {
            RunInNewProgram(() =>
            {
                // Creating the subclass makes it Application.Current. Its prefix is then expected
                // to start the event source names, and its expression of dismay to appear in the
                // failed-write notice.
                new HostApplication();
                var errors = new StringWriter();
                Console.SetError(errors);
                var logger = LogManager.GetLogger("Orders");
                logger.IsAsynchronous = false;
                logger.FileOutputFolder = Input;
                // The file name "." is the folder itself, so the write fails and the notice goes
                // to standard error.
                logger.FileOutputFilename = ".";
                logger.Log("lost");

                Assert.Equal("Acme-Orders", logger.SystemEventLogSourceName);
                Assert.Equal("Acme-LogNut", LogManager.GetLogger().SystemEventLogSourceName);
                Assert.StartsWith("Acme  Oh no!: Unable to write to the log file.", errors.ToString());
            });
        }

        /// <summary>
        /// One object serves as Application, as the app interface and as its own interlocution.
        /// </summary>
        private class HostApplication : Application, IApp, IInterlocution
        {
            public string ProductIdentificationPrefix
            {
                get { return "Acme"; }
            }

            public IInterlocution TheInterlocution
            {
                get { return this; }
            }

            public string GetAnExpressionOfDismay()
            {
                return "Oh no!";
            }
        }
    }
}
