/*
 * Holds one depot file from a Perforce files record: depot path, file name, revision and time; the
 * list view sorts on m_Time.
 */
using System;




namespace MotionBuilderBatcher
{
    public class p4file
    {
        private string File;
        private string Fullpath;
        private string Revision;
        private DateTime Time;

        public string m_File
        {
            get { return File; }
            set { File = value; }
        }
        public string m_Fullpath
        {
            get { return Fullpath; }
            set { Fullpath = value; }
        }
        public string m_Revision
        {
            get { return Revision; }
            set { Revision = value; }
        }
        public DateTime m_Time
        {
            get { return Time; }
            set { Time = value; }
        }

        public p4file(P4API.P4Record record)
        {
            this.m_Fullpath = record["depotFile"];
            this.m_File = System.IO.Path.GetFileName(m_Fullpath);
            this.m_Revision = record["rev"];
            DateTime DT = new DateTime(1970, 1, 1);
            // The record's time counts seconds since the Unix epoch, so 86400 gives one day after
            // it; a missing or non-numeric value makes UInt32.Parse throw.
            DT = DT.AddSeconds(UInt32.Parse(record["time"]));
            this.m_Time = DT;
        }
    }
}
