/*
 * Runs one MotionBuilder session per file and logs the run. startMB stores the file, script root
 * and module lists, then runMB writes a Python startup script, launches the program and waits. The
 * script registers three callbacks: after enough idle ticks it syncs and opens the file, on open
 * it imports the OpenList modules, and when opening completes it imports the CompletedList modules
 * and kills the program. Importing a module runs its top-level code, which is how the chosen
 * scripts take effect. The same log file collects every run and ShowLog opens it in a viewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using RSG.Base.Logging;
using RSG.Base.Logging.Universal;

namespace MotionBuilderBatcher
{
    class startProcess
    {
        private String mbFile;
        private IUniversalLog gLog;
        /// <summary>
        /// Open only while runMB writes the script; the write methods use it and need it open.
        /// </summary>
        private StreamWriter excutePythonFile;
        private scriptLists mScriptLists;
        private string mRoot;
        private string logFile;
        public startProcess()
       {
           Random rnd = new Random();
           // Next's upper bound is exclusive, so the number is 1 to 65534 and separate runs
           // usually get separate log files.
           Int32 rn = rnd.Next(1, 65535);
           logFile = System.IO.Path.Combine(config.mConfig.ToolsLogs, String.Format("mbBatcherLog.{0}.ulog",rn.ToString()));


           LogFactory.Initialize(null, true);
           // Create an universal log and a file to log to.
           gLog = LogFactory.CreateUniversalLog(logFile);
           // Appends to the log file and flushes on every entry, so the viewer sees messages as
           // they are written.
           UniversalLogFile file = new UniversalLogFile(logFile, FileMode.Append, FlushMode.All, gLog, 1000);
           gLog.Message("Starting batcher");
       }

        /// <summary>
        /// The three fields must be set before runMB, since the write methods read them.
        /// </summary>
        public void startMB(string filename, string _rootpath, scriptLists _scriptList)
        {
            mbFile = filename;
            mScriptLists = _scriptList;
            mRoot = _rootpath;
            runMB();
        }

        public void ShowLog()
        {
            String filePath = String.Format("{0}\\bin\\UniversalLogViewer\\UniversalLogViewer.exe",config.mConfig.ToolsRoot);
            Process process = new Process();
            process.StartInfo.FileName = filePath;
            process.StartInfo.Arguments = logFile;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
            process.StartInfo.UseShellExecute = true;
            process.Start();
        }

        /// <summary>
        /// Writes the idle callback; the generated Python is tab-indented, so the tab counts set
        /// the nesting.
        /// </summary>
        private void writeEventIdle()
        {
            excutePythonFile.WriteLine();
            excutePythonFile.WriteLine("def CallbackIdle(eventsource, event):");
            excutePythonFile.WriteLine("\tglobal processStarted");
            excutePythonFile.WriteLine("\tglobal numSync");
            excutePythonFile.WriteLine("\tnumSync += 1");

            // The file is opened only after more than 60 idle ticks, once, since processStarted
            // stays true afterwards.
            excutePythonFile.WriteLine("\tif numSync > 60 and not processStarted:");
            excutePythonFile.WriteLine("\t\tprint \"Processing...\"");
            excutePythonFile.WriteLine("\t\tprocessStarted = True");
            // Unregistering here stops the callback from running again.
            excutePythonFile.WriteLine("\t\tsys.OnUIIdle.Remove(CallbackIdle)");

            excutePythonFile.WriteLine("\t\ttry:");
            // This WriteLine overload formats, so {0} becomes the file path.
            excutePythonFile.WriteLine("\t\t\tfileState = p4.Sync(\"{0}\")", mbFile);
            excutePythonFile.WriteLine();
            foreach (var s in mScriptLists.IdleList)
            {
                excutePythonFile.WriteLine(String.Format("\t\t\timport {0}", s));
                gLog.Message(String.Format("\texecuting script {0}", s));
            }
            excutePythonFile.WriteLine();
            excutePythonFile.WriteLine("\t\t\topenOptions = pyfbsdk.FBFbxOptions(True)");
            // Opening the file raises the open events that run the other two callbacks.
            excutePythonFile.WriteLine(String.Format("\t\t\tpyfbsdk.FBApplication().FileOpen( \"{0}\", False, openOptions )", mbFile));
            // Any error in the sync, imports or open is ignored inside the script.
            excutePythonFile.WriteLine("\t\texcept:pass");


        }

        private void writeEventFileLoaded()
        {
            excutePythonFile.WriteLine();
            excutePythonFile.WriteLine("'''Run scripts after loaded'''");
            excutePythonFile.WriteLine("def CallbackOpenCompleted(eventsource, event):");
            excutePythonFile.WriteLine();
            foreach (var s in mScriptLists.CompletedList)
            {
                excutePythonFile.WriteLine(String.Format("\timport {0}", s));
                gLog.Message(String.Format("\texecuting script {0}", s));
            }
            excutePythonFile.WriteLine();
            excutePythonFile.WriteLine("\tapp.OnFileOpenCompleted.Remove(CallbackOpenCompleted)");
            // Kills each process named motionbuilder.exe found in tasklist, which ends the run and
            // lets WaitForExit return.
            excutePythonFile.WriteLine("\tfor line in os.popen('tasklist'):");
            excutePythonFile.WriteLine("\t\ttry:");
            excutePythonFile.WriteLine("\t\t\tline = line.split()");
            excutePythonFile.WriteLine("\t\t\tprocessName = line[0]");    
            excutePythonFile.WriteLine("\t\t\tprocessId = line[1]");
            excutePythonFile.WriteLine("\t\t\tif processName == \"motionbuilder.exe\":");
            // No format argument is passed, so {0} stays literal and Python's format fills in the
            // process id.
            excutePythonFile.WriteLine("\t\t\t\tos.system( \"taskkill /pid {0} /f\".format( processId ) )");
            excutePythonFile.WriteLine("\t\texcept: pass");
        }

        private void writeEventFileOpen()
        {
            excutePythonFile.WriteLine();
            excutePythonFile.WriteLine("'''Run scripts before loading scene'''");
            excutePythonFile.WriteLine("def CallbackOpen(eventsource, event):");
            excutePythonFile.WriteLine();
            foreach (var s in mScriptLists.OpenList)
            {
                excutePythonFile.WriteLine(String.Format("\timport {0}", s));
                gLog.Message(String.Format("\texecuting script {0}", s));
            }
            excutePythonFile.WriteLine();
            // Removed after its first run, so later opens don't import the modules again.
            excutePythonFile.WriteLine("\tapp.OnFileOpen.Remove(CallbackOpen)");
        }

        /// <summary>
        /// Writes the startup script, starts the program and waits for the script to kill it.
        /// </summary>
        private void runMB()
        {
            // The script lands in the startup scripts folder under the chosen script root.
            String batFile = string.Format("{0}\\dcc\\motionbuilder2014\\python\\startup\\scripts\\batch.py",mRoot);
            string message = String.Format("Writing batch file {0}", batFile);

            gLog.Warning(message);
            Process process = new Process();
            try
            {
                // false overwrites any script left from an earlier run.
                excutePythonFile = new StreamWriter(batFile,false);
                excutePythonFile.WriteLine( "import pyfbsdk" );
                excutePythonFile.WriteLine( "import RS.Tools.UI.Commands" );
                excutePythonFile.WriteLine( "import RS.Perforce as p4" );
                excutePythonFile.WriteLine( "import RS.Utils.Process" );
                excutePythonFile.WriteLine( "import os" );
                excutePythonFile.WriteLine();
                excutePythonFile.WriteLine( "sys = pyfbsdk.FBSystem()" );
                excutePythonFile.WriteLine( "app = pyfbsdk.FBApplication()" );
                excutePythonFile.WriteLine( "numSync = 0" );
                excutePythonFile.WriteLine( "processStarted = False" );
                excutePythonFile.WriteLine();
                gLog.Message("Executing Idle Process");
                writeEventIdle();
                gLog.Message("Executing Pre Open FIle process");
                writeEventFileOpen();
                gLog.Message("Executing Script after File Loaded process");
                writeEventFileLoaded();
                excutePythonFile.WriteLine();
                // The callbacks are registered only after all three are defined, as Python needs.
                excutePythonFile.WriteLine( "sys.OnUIIdle.Add(CallbackIdle)" );
                excutePythonFile.WriteLine("app.OnFileOpen.Add(CallbackOpen)");
                excutePythonFile.WriteLine("app.OnFileOpenCompleted.Add(CallbackOpenCompleted)");
                excutePythonFile.Close();
                gLog.Message(String.Format("Loading File {0}",mbFile));
                process.StartInfo.FileName = @"C:\Program Files\Autodesk\MotionBuilder 2014\bin\x64\motionbuilder.exe";
                process.StartInfo.Arguments = "-suspendMessages";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                process.StartInfo.UseShellExecute = true;
                process.Start();
                
                // Waits up to 2,000,000 ms, about 33 minutes, before logging the file as
                // incomplete.
                process.WaitForExit(2000000);
                if (!process.HasExited)
                    gLog.Error(String.Format("Incomplete: File {0} did not close down", mbFile));
                else
                    gLog.Message("Complete sucessfully");
            }
            catch (Exception ex)
            {
                // Errors writing the script or starting the program are logged rather than thrown.
                gLog.Error(String.Format("Failed: {0}", ex.Message));
            }
            finally
            {
                // Kill throws when the process has already exited or never started, so the
                // exception is swallowed.
                try { process.Kill(); }
                catch { }

                try { process.Dispose(); }
                catch { }

                // Removes the startup script once the run is over; a failure is only logged.
                try { File.Delete(batFile); }
                catch { gLog.Error(String.Format("Unable to Delete File {0}", batFile)); }
            }
        }
    }
}
