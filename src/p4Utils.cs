/*
 * Wraps one shared Perforce connection: init sets the working directory, sync fetches files, and
 * getDepotFiles lists depot files as p4file objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.SourceControl.Perforce;
using P4API;

namespace MotionBuilderBatcher
{
    class p4Utils
    {
        public static P4 p4;
        public static void init(string _cwd = "x:/")
        {
            p4 = new P4();
            p4.CWD = _cwd;
        }

        public static void sync(string[] nPath)
        {
            p4.Run("sync",nPath);
        }

        public static List<p4file> getDepotFiles(string nPath, string ext = "fbx")
        {
            List<p4file> flist = new List<p4file>();
            p4.Connect();
            // Makes a wildcard such as folder/...fbx, matching files in any subfolder whose names
            // end in the extension; -e drops deleted files.
            string[] args = new string[] 
            {
                "-e",
                string.Format("{0}/...{1}",nPath,ext)
            };
            P4RecordSet records = p4.Run("files", args);
            foreach (P4Record record in records.Records)
            {
                string depotPath = record["depotFile"];
                // Case-insensitive, so a path like .../Face_Rig.fbx is left out.
                if (!depotPath.ToLower().Contains("face"))
                {
                    flist.Add(new p4file(record));
                }
            }

            return flist;
        }
    }
}
