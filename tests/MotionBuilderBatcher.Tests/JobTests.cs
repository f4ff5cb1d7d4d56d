/*
 * Runs each step of a batch job against a depot that is a plain folder. Each test gets its own
 * temp folder, holding a depot and a workspace, with P4ROOT pointing at the depot, and Dispose
 * deletes that folder. The Perforce tests put files in the depot and then check what p4Utils lists
 * or copies. The capture tests build the script and check its lines, or run sendtoCapture with
 * standard output sent to a file through libc. The last test runs startMB and reads the newest
 * batcher log.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace MotionBuilderBatcher.Tests
{
    /// <summary>
    /// One test a job, calling the classes that MainWindow hands its work to, in the order that it
    /// calls them. Each test works below a temp folder of its own, with P4ROOT set to its depot.
    /// </summary>
    public class JobTests : IDisposable
    {
        private const string Scenes = "//depot/main/art/animation/cutscene/!!scenes";
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets a fresh random
        /// folder.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string depot;
        private readonly string workspace;

        public JobTests()
        {
            depot = Path.Combine(temp, "depot");
            workspace = Path.Combine(temp, "workspace");
            Directory.CreateDirectory(depot);
            // P4ROOT is an environment variable of the whole process, so it is set again for each
            // test to point depot paths at that test's own folder.
            Environment.SetEnvironmentVariable("P4ROOT", depot);
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// Makes the file at a depot path, such as "//depot/a/b.fbx", with the given last write time.
        /// </summary>
        private void AddDepotFile(string depotPath, DateTime lastWriteUtc)
        {
            // Trimming the slashes and keeping the rest, "//depot/a/b.fbx" becomes
            // temp/depot/depot/a/b.fbx, the same place the folder-backed depot looks for it.
            string file = Path.Combine(depot, depotPath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The file's content is its own depot path, so a copy shows which source it came from.
            File.WriteAllText(file, depotPath);
            // The listing reports this time as whole seconds since 1970.
            File.SetLastWriteTimeUtc(file, lastWriteUtc);
        }

        [Fact]
        public void CutsceneListHoldsSceneFilesWithoutFaceFiles()
        {
            // Neither time has a fraction of a second, so each one comes back unchanged after the
            // round trip through whole seconds.
            DateTime introTime = new DateTime(2020, 1, 2, 3, 4, 5);
            DateTime battleTime = new DateTime(2021, 6, 7, 8, 9, 10);
            AddDepotFile(Scenes + "/intro.fbx", introTime);
            AddDepotFile(Scenes + "/act1/battle.fbx", battleTime);
            // The Face file and the .txt file are there to be left out: only the two scene .fbx
            // files are expected.
            AddDepotFile(Scenes + "/act1/Face/battle_face.fbx", battleTime);
            AddDepotFile(Scenes + "/act1/notes.txt", battleTime);

            p4Utils.init(workspace);
            // The files are sorted by name because the order of a folder listing is not fixed.
            var files = p4Utils.getDepotFiles(Scenes).OrderBy(f => f.m_File).ToList();

            Assert.Equal(new[] { "battle.fbx", "intro.fbx" }, files.Select(f => f.m_File));
            Assert.Equal(new[] { Scenes + "/act1/battle.fbx", Scenes + "/intro.fbx" }, files.Select(f => f.m_Fullpath));
            Assert.Equal(new[] { "1", "1" }, files.Select(f => f.m_Revision));
            Assert.Equal(new[] { battleTime, introTime }, files.Select(f => f.m_Time));
        }

        [Fact]
        public void SyncCopiesDepotFilesBelowWorkspace()
        {
            string[] paths = { "//depot/main/a.fbx", "//depot/main/sub/b.fbx" };
            foreach (string path in paths)
                AddDepotFile(path, DateTime.UtcNow);

            p4Utils.init(workspace);
            p4Utils.sync(paths);

            // A depot path such as //depot/main/sub/b.fbx is expected at
            // workspace/depot/main/sub/b.fbx, holding its own path.
            foreach (string path in paths)
                Assert.Equal(path, File.ReadAllText(Path.Combine(workspace, path.TrimStart('/'))));
        }

        [Fact]
        public void CaptureScriptHoldsOneRoundOfCommandsThenExit()
        {
            // The script is expected at a fixed name in the system temp folder, which every run on
            // the machine shares.
            string captureFile = Path.Combine(Path.GetTempPath(), "captureTemp.txt");
            CaptureAutomation.clearScript();
            CaptureAutomation.writeScript("//depot/main/a.fbx");
            CaptureAutomation.writeScript("//depot/main/sub/b.fbx");
            CaptureAutomation.writeScriptExit();
            Assert.Equal(new[] { @"frame_capture x:\depot\main\a.fbx", @"frame_capture x:\depot\main\sub\b.fbx", "exit" },
                File.ReadAllLines(captureFile));

            // The second round checks that clearScript drops the lines of the first round and
            // leaves none behind. Each path is expected as "x:" plus the path with one leading
            // slash and backslashes, so //depot/main/c.fbx becomes x:\depot\main\c.fbx.
            CaptureAutomation.clearScript();
            CaptureAutomation.writeScript("//depot/main/c.fbx");
            CaptureAutomation.writeScriptExit();
            Assert.Equal(new[] { @"frame_capture x:\depot\main\c.fbx", "exit" }, File.ReadAllLines(captureFile));
        }

        [DllImport("libc")]
        private static extern int open(string path, int flags, int mode);
        [DllImport("libc")]
        private static extern int dup(int fd);
        [DllImport("libc")]
        private static extern int dup2(int fd, int target);
        [DllImport("libc")]
        private static extern int close(int fd);

        /// <summary>
        /// Runs the action with the standard output of this process, and so of the programs that it
        /// starts, written to the given file.
        /// </summary>
        private static void WithOutputTo(string file, Action action)
        {
            // Keeps a copy of the real standard output so that it can be put back afterwards.
            int saved = dup(1);
            int fd = open(file, 0x241, 420); // O_WRONLY | O_CREAT | O_TRUNC, rw-r--r--
            // Programs started while descriptor 1 points at the file inherit it, so their output
            // lands in the file too.
            dup2(fd, 1);
            // Descriptor 1 now refers to the file, so this second descriptor is no longer needed.
            close(fd);
            try
            {
                action();
            }
            finally
            {
                // This runs in finally, so standard output is put back even if the action throws.
                dup2(saved, 1);
                close(saved);
            }
        }

        [Fact]
        public void CaptureToolReadsTheScriptFromATempFolderWithASpace()
        {
            // The script's path is fixed from the user's temp folder when the class loads, so it is
            // pointed at a temp folder with a space, as under an account name such as "user name".
            FieldInfo tempFile = typeof(CaptureAutomation).GetField("DEFAULT_TEMP_FILE", BindingFlags.NonPublic | BindingFlags.Static);
            string userTemp = Path.Combine(temp, "user name");
            Directory.CreateDirectory(userTemp);
            // The old value is kept and put back in finally, because a static field outlives this
            // test within the process.
            string defaultTempFile = (string)tempFile.GetValue(null);
            tempFile.SetValue(null, Path.Combine(userTemp, "captureTemp.txt"));
            string output = Path.Combine(temp, "output.txt");
            try
            {
                CaptureAutomation.clearScript();
                CaptureAutomation.writeScript("//depot/main/a.fbx");
                CaptureAutomation.writeScriptExit();
                config.init();
                // The expected output line starts with this host name.
                CaptureAutomation.HOST = "capture01";
                WithOutputTo(output, CaptureAutomation.sendtoCapture);
            }
            finally
            {
                tempFile.SetValue(null, defaultTempFile);
            }
            // This line can only appear if the tool read the script at the path with the space
            // intact.
            Assert.Contains(@"capture01: frame_capture x:\depot\main\a.fbx", File.ReadAllText(output));
        }

        [Fact]
        public void BatchRunLogsModulesAndFileThenRemovesScript()
        {
            string scriptRoot = Path.Combine(temp, "scripts");
            string scriptsFolder = Path.Combine(scriptRoot, "dcc", "motionbuilder2014", "python", "startup", "scripts");
            Directory.CreateDirectory(scriptsFolder);
            // One module in each list; each one is expected in the log as "executing script"
            // followed by its name.
            scriptLists lists = new scriptLists();
            lists.OpenList.Add("RS.Utils.Automation.before");
            lists.CompletedList.Add("RS.Utils.Automation.after");
            lists.IdleList.Add("RS.Utils.Automation.idle");
            string file = "x:" + Scenes + "/intro.fbx";

            config.init();
            new startProcess().startMB(file, scriptRoot, lists);

            // ToolsLogs comes from the tools config and not from this test's folder, so logs from
            // earlier runs may be there; the newest one is taken.
            string logFile = new DirectoryInfo(config.mConfig.ToolsLogs).GetFiles("mbBatcherLog.*.ulog")
                .OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
            string log;
            // ReadWrite sharing is needed because the log may still be held open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                log = reader.ReadToEnd();
            Assert.Contains("executing script RS.Utils.Automation.before", log);
            Assert.Contains("executing script RS.Utils.Automation.after", log);
            Assert.Contains("executing script RS.Utils.Automation.idle", log);
            Assert.Contains("Loading File " + file, log);
            // batch.py is expected to be gone from the scripts folder once the run ends.
            Assert.False(File.Exists(Path.Combine(scriptsFolder, "batch.py")));
        }
    }
}
