/*
 * Appends timestamped messages to the file named by Path, guarded by one static lock shared by
 * every Logger instance; calls made before Path is set are dropped.
 */
namespace Foundation.Logging
{
    using System;
    using System.IO;

    public class Logger
    {
        private static readonly object FileLock = new object();

        /// <summary>
        /// The log file; nothing is written before it is set.
        /// </summary>
        public string Path { get; set; }

        public void WriteToFileThreadSafe(string message)
        {
            if (string.IsNullOrEmpty(Path))
            {
                return;
            }
            lock (FileLock)
            {
                // The newline comes before each entry, so a new file opens with an empty line and
                // the last entry has no trailing newline.
                File.AppendAllText(Path, $"{Environment.NewLine}{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
            }
        }
    }
}
