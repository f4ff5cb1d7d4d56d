// Stand-in for the outside RSG.SourceControl.Perforce and P4API libraries, which can't be had
// here. In place of a Perforce server, the depot is a plain folder named by the environment
// variable P4ROOT: "//depot/a/b.fbx" is the file "depot/a/b.fbx" below it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using P4API;

namespace P4API
{
    public class P4Record
    {
        private readonly Dictionary<string, string> fields;

        internal P4Record(Dictionary<string, string> fields)
        {
            this.fields = fields;
        }

        public string this[string key]
        {
            get { return fields[key]; }
        }
    }

    public class P4RecordSet
    {
        public P4Record[] Records { get; internal set; }
    }
}

namespace RSG.SourceControl.Perforce
{
    public class P4
    {
        public string CWD { get; set; }

        /// <summary>
        /// Throws, as a failed connection does, when P4ROOT is unset or its folder is missing.
        /// </summary>
        public void Connect()
        {
            DepotRoot();
        }

        /// <summary>
        /// Runs "files" or "sync"; arguments starting with "-" are flags and are passed over. Only
        /// "files" gives records.
        /// </summary>
        public P4RecordSet Run(string command, params string[] args)
        {
            string root = DepotRoot();
            IEnumerable<string> specs = args.Where(a => !a.StartsWith("-"));
            List<P4Record> records = new List<P4Record>();
            if (command == "files")
            {
                foreach (string spec in specs)
                {
                    // "//path/...ext" is every file at any depth below //path whose name ends with ext.
                    int wildcard = spec.IndexOf("/...");
                    string folder = LocalPath(root, spec.Substring(0, wildcard));
                    string ext = spec.Substring(wildcard + 4);
                    if (!Directory.Exists(folder))
                        continue;
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        if (!Path.GetFileName(file).EndsWith(ext))
                            continue;
                        long time = (long)(File.GetLastWriteTimeUtc(file) - new DateTime(1970, 1, 1)).TotalSeconds;
                        records.Add(new P4Record(new Dictionary<string, string>
                        {
                            { "depotFile", "/" + file.Substring(root.Length).Replace('\\', '/') },
                            { "rev", "1" },
                            { "time", time.ToString() }
                        }));
                    }
                }
            }
            else if (command == "sync")
            {
                foreach (string spec in specs)
                {
                    string clientFile = LocalPath(CWD, spec);
                    Directory.CreateDirectory(Path.GetDirectoryName(clientFile));
                    File.Copy(LocalPath(root, spec), clientFile, true);
                }
            }
            else
            {
                throw new NotSupportedException(string.Format("Unknown command {0}", command));
            }
            return new P4RecordSet { Records = records.ToArray() };
        }

        private static string DepotRoot()
        {
            string root = Environment.GetEnvironmentVariable("P4ROOT");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                throw new InvalidOperationException("Perforce connection failed: P4ROOT is unset or its folder is missing.");
            return Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Maps a depot path such as "//depot/a/b.fbx" to the same path below folder.
        /// </summary>
        private static string LocalPath(string folder, string depotPath)
        {
            return Path.Combine(folder, depotPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
