// Plain stand-in for the studio's universal log viewer, which is not rebuilt here: it prints the
// log file named by its argument and exits.
using System;
using System.IO;

namespace UniversalLogViewer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // ReadWrite sharing, because the batcher still holds the log open for writing.
            using (var stream = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                Console.Write(reader.ReadToEnd());
            }
        }
    }
}
