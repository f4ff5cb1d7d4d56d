// Plain stand-in for the studio's capture console tool, which is not rebuilt here. It captures
// nothing: it prints each command of the --script file before its exit line, with the --host.
using System;
using System.IO;

namespace RSG.Pipeline.Automation.Console
{
    /// <summary>
    /// Reads "--host HOST --nopopups --script FILE" and prints "HOST: COMMAND" for each command.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string host = Value(args, "--host");
            foreach (string line in File.ReadAllLines(Value(args, "--script")))
            {
                if (line.Trim() == "exit")
                    break;
                System.Console.WriteLine("{0}: {1}", host, line);
            }
            return 0;
        }

        /// <summary>
        /// The argument after the given option.
        /// </summary>
        private static string Value(string[] args, string option)
        {
            return args[Array.IndexOf(args, option) + 1];
        }
    }
}
