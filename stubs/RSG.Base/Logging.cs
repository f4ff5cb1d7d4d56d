// Stand-in for the outside RSG.Base.Logging and RSG.Base.Logging.Universal libraries, which can't
// be had here: a universal log whose messages go, one line each, to the files attached to it.
using System;
using System.IO;
using RSG.Base.Logging.Universal;

namespace RSG.Base.Logging
{
    public enum FlushMode
    {
        All
    }

    public static class LogFactory
    {
        /// <summary>
        /// This stand-in has nothing to set up before logs are made.
        /// </summary>
        public static void Initialize(object host, bool isTool)
        {
        }

        public static IUniversalLog CreateUniversalLog(string name)
        {
            return new UniversalLog();
        }
    }
}

namespace RSG.Base.Logging.Universal
{
    public interface IUniversalLog
    {
        void Message(string message);
        void Warning(string message);
        void Error(string message);
    }

    internal class UniversalLog : IUniversalLog
    {
        internal event Action<string, string> Logged;

        public void Message(string message)
        {
            Log("Message", message);
        }

        public void Warning(string message)
        {
            Log("Warning", message);
        }

        public void Error(string message)
        {
            Log("Error", message);
        }

        private void Log(string level, string message)
        {
            if (Logged != null)
                Logged(level, message);
        }
    }

    /// <summary>
    /// Writes each message of the log as one line of the file, flushed at once as FlushMode.All,
    /// the only mode, asks.
    /// </summary>
    public class UniversalLogFile
    {
        private readonly StreamWriter writer;

        public UniversalLogFile(string path, FileMode mode, FlushMode flushMode, IUniversalLog log, int bufferSize)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            writer = new StreamWriter(new FileStream(path, mode, FileAccess.Write, FileShare.Read), System.Text.Encoding.UTF8, bufferSize);
            ((UniversalLog)log).Logged += Write;
        }

        private void Write(string level, string message)
        {
            writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, level, message);
            writer.Flush();
        }
    }
}
