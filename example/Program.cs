namespace LogNut.Example
{
    using System;
    using System.IO;

    /// <summary>
    /// Logs a few records at each level to the console and to a log file in the given folder.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono Example.exe LOG-FOLDER");
                return 1;
            }

            LogManager.DefaultFileOutputFolder = Path.GetFullPath(args[0]);
            var logger = LogManager.GetLogger("Example");
            // Write each record at once, so that all of them are in the file when the program ends.
            logger.IsAsynchronous = false;

            logger.Log("Starting");
            logger.Debug("Reading the settings");
            logger.InfoFormat("Read {0} settings from {1}", 3, "example.ini");
            logger.Warn("The cache is empty");
            logger.Error("Could not reach the server");
            logger.Fatal("Giving up");
            try
            {
                File.ReadAllText(Path.Combine(args[0], "missing.txt"));
            }
            catch (Exception x)
            {
                logger.LogException("reading missing.txt", x);
            }

            Console.WriteLine("The log file is " + logger.FileOutputPath);
            return 0;
        }
    }
}
