using System;
using System.IO;

namespace CodePlex.SharePointInstaller
{
    public interface ILog
    {
        void Info(string message);

        void Error(string message, Exception exception);
    }

    /// <summary>
    /// Hands out the installer's log, setup.log in the working directory (beside upgrade.log).
    /// </summary>
    public static class LogManager
    {
        private const string LogFile = "setup.log";
        private static readonly ILog log = new FileLog();

        public static ILog GetLogger()
        {
            return log;
        }

        /// <summary>
        /// Appends one line per entry with its time and level; an error adds its exception.
        /// </summary>
        private sealed class FileLog : ILog
        {
            private readonly object sync = new object();

            public void Info(string message)
            {
                Write("INFO", message);
            }

            public void Error(string message, Exception exception)
            {
                Write("ERROR", exception == null ? message : message + Environment.NewLine + exception);
            }

            private void Write(string level, string message)
            {
                lock (sync)
                {
                    File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
        }
    }
}
