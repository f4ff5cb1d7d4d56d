using System;
using System.IO;
using System.Diagnostics;
using fileUtils = MotionBuilderBatcher.fileutils;

namespace MotionBuilderBatcher
{
    /// <summary>
    /// Builds a plain-text command file in the temp folder and hands it to the console automation
    /// tool for one capture host. All state is static, so only one script can be built at a time.
    /// </summary>
    class CaptureAutomation
    {
        private static string EXE = "RSG.Pipeline.Automation.Console.exe";
        private static string ARG = "--nopopups --script";
        /// <summary>
        /// GetTempPath ends with a separator, so plain concatenation gives a path inside the user
        /// temp folder.
        /// </summary>
        private static string DEFAULT_TEMP_FILE = string.Format("{0}captureTemp.txt", Path.GetTempPath());
        public static StreamWriter streamFile;
        private static string _Host;

        public static string HOST
        {
            get { return _Host; }
            set { _Host = value; }
        }

        /// <summary>
        /// Writes a frame capture command for each of the given files.
        /// </summary>
        /// <param name="fbList"></param>

        [Obsolete]
        static private void runCommand(string[] fbList)
        {
            foreach (string s in fbList)
            {
                writeScript(s);
            }
        }

        /// <summary>
        /// Deletes the Default temp File if it exsists. Each time the list out put changes the file is written to. This also ensures this is a fresh file
        /// </summary>
        static public void clearScript()
        {
            // Must run before the first writeScript, because writeScript only appends.
            if (File.Exists(DEFAULT_TEMP_FILE))
            {
                File.Delete(DEFAULT_TEMP_FILE);
            }
        }

        /// <summary>
        /// This appends a frame capture command for the given file to the default temp file.
        /// </summary>
        static public void writeScript(string filename)
        {
            string safePath = fileUtils.toSafePath(filename);
            // Example: "//depot/a/b.fbx" becomes "\depot\a\b.fbx", giving the line "frame_capture
            // x:\depot\a\b.fbx".
            string command = string.Format("frame_capture x:{0}", safePath);
            // Opens in append mode and closes after one line, so each call adds exactly one
            // command and leaves the file unlocked.
            streamFile = new StreamWriter(DEFAULT_TEMP_FILE, true);
            streamFile.WriteLine(command);
            streamFile.Close();
        }

        /// <summary>
        /// Writes the EXIT command to the script once all other scripts have executed
        /// </summary>
        static public void writeScriptExit()
        {
            streamFile = new StreamWriter(DEFAULT_TEMP_FILE, true);
            // Must be appended after every frame_capture line.
            streamFile.WriteLine("exit");
            streamFile.Close();
        }

        /// <summary>
        /// this sends the stripts to capture
        /// </summary>

        static public void sendtoCapture()
        {
            Process process = new Process();
            // Needs config.init to have run; the tool is looked for under ToolsRoot\ironlib\lib.
            string Cpath = string.Format("{0}\\ironlib\\lib\\{1}",config.mConfig.ToolsRoot,EXE);
            process.StartInfo.FileName = Cpath;
            // HOST must be set before this call; it is passed as --host.
            process.StartInfo.Arguments = string.Format("--host {0} {1} \"{2}\"", HOST, ARG, DEFAULT_TEMP_FILE);
            process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            // Waits at most 10 seconds, so the capture may still be running when this returns; the
            // exit code is not read.
            process.WaitForExit(10000);
            process.Dispose();
        }
    }
}
