/*
 * Main window of a batch tool for cutscene FBX files kept in Perforce. On start it loads
 * configuration, lists the projects and fills the file list with the selected project's depot FBX
 * files, newest first. Three list boxes hold Python module names picked from disk, which
 * startProcess writes into a startup script before launching one MotionBuilder run per selected
 * file. Another button writes a frame-capture script for the selection and hands it to the
 * automation console on the chosen host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Microsoft.Win32;
using RSG.Editor.Controls;


using fileUtils=MotionBuilderBatcher.fileutils;
using System.ComponentModel;


using P4 = RSG.SourceControl.Perforce.P4;




namespace MotionBuilderBatcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RsMainWindow
    {
        #region "Properties"
        /// <summary>
        /// Script root chosen in comboBox1; used as the dialog's start folder and as the place
        /// where startProcess writes its script.
        /// </summary>
        string rootPath;

        /// <summary>
        /// Thread that runs the splash window, so it can be shown and aborted apart from the UI
        /// thread.
        /// </summary>
        private Thread _LoadingDataThread;
        startProcess sp;
        scriptLists mScriptLists;
        #endregion

        #region "constructors"
        public MainWindow()
        {
            // Must run first: startProcess and p4Utils.init both read config.mConfig.
            config.init();
            sp = new startProcess();
            mScriptLists = new scriptLists();
            // Controls exist only after InitializeComponent, so the list boxes are bound after it.
            InitializeComponent();
            p4Utils.init(config.mConfig.Project.Root);
            getDLCProjects();
            //set up the listboxes
            this.lb_RunAfter.ItemsSource = mScriptLists.CompletedList;
            this.lb_RunIdle.ItemsSource = mScriptLists.IdleList;
            this.lb_RunBefore.ItemsSource = mScriptLists.OpenList;
            //set up the options

            this.comboBox1.ItemsSource = new List<string>() { "Wildwest", "Project" };
            this.comboBox1.SelectedIndex = 0;
        }
        #endregion


        #region methods

        private void getDLCProjects()
        {
            IDictionary<string, RSG.Base.Configuration.IProject> dict = config.mConfig.DLCProjects;
            // The main project is added to the DLC dictionary so it shows in the same combo box;
            // the key is the project name.
            dict.Add(config.mConfig.Project.Name, config.mConfig.Project);
            this.DLC_PROJECTS.ItemsSource = dict;
            this.DLC_PROJECTS.SelectedIndex = 0;
            this.comboBox2.ItemsSource = new List<String>() { "framegrab-a.example", "framegrab-b.example" };

            if (config.mConfig.Project.Name == "rdr3")
                this.comboBox2.SelectedIndex = 1;
            else this.comboBox2.SelectedIndex = 0;
        }
        private void populateViews(RSG.Base.Configuration.IProject project)
        {
            string CutsceneFolder = string.Format("{0}/animation/cutscene/!!scenes", project.DefaultBranch.Art);

            List<p4file> p4files = p4Utils.getDepotFiles(CutsceneFolder);
            ICollectionView view = CollectionViewSource.GetDefaultView(p4files);
            // The sort names the m_Time property of p4file, so renaming that property breaks the
            // sort.
            view.SortDescriptions.Add(new SortDescription("m_Time", ListSortDirection.Descending));
            lv_fbxfiles.ItemsSource = view;
        }

        /// <summary>
        /// Returns a dotted module name for a chosen .py file, or null when the dialog is cancelled
        /// or the path has no RS folder.
        /// </summary>
        private String getDialogResult()
        {
            String module = null;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".py";
            openFileDialog.Filter = "Python Files (*.py)|*.py";
            openFileDialog.InitialDirectory = string.Format( "{0}\\dcc\\motionbuilder2014\\python\\RS\\Utils\\Automation",rootPath) ;
            Nullable<bool> result = openFileDialog.ShowDialog();
            if (result == true)
            {
                string tmp = returnModuleName(openFileDialog.FileName);
                if (tmp != "")
                {
                    module = tmp;
                }
            }
            return module;
        }

        /// <summary>
        /// Builds a Python module path from the RS folder down, e.g.
        /// ...\python\RS\Utils\Automation\foo.py gives RS.Utils.Automation.foo; returns an empty
        /// string if no folder is named RS.
        /// </summary>
        private string returnModuleName(String filename)
        {
            string _tmp = "";
            var parts = filename.Split('\\');
            int index = Array.IndexOf(parts, "RS");
            if (index > -1)
            {
                for (int i = index; i < parts.Length - 1; i++)
                {
                    _tmp = _tmp + string.Format("{0}.", parts[i]);
                }
                // Takes the file name up to its first dot, dropping the .py extension.
                _tmp = _tmp + parts[parts.Length-1].Split('.')[0];
            }
            return _tmp;
        }
        private void StartLoadingData()
        {
            this._LoadingDataThread = new Thread(new ThreadStart(this.LoadingDataPrompt));
            // A WPF window needs an STA thread; background means the thread won't keep the app
            // alive.
            this._LoadingDataThread.SetApartmentState(ApartmentState.STA);
            this._LoadingDataThread.IsBackground = true;
            this._LoadingDataThread.Start();
        }

        public void LoadingDataPrompt()
        {
            LoadingWindow splash = new LoadingWindow();
            splash.Show();
            // Runs a dispatcher loop on this thread so the splash stays drawn while the UI thread
            // is busy.
            System.Windows.Threading.Dispatcher.Run();
        }
        private void EndLoadingData()
        {
            if (this._LoadingDataThread != null && this._LoadingDataThread.IsAlive)
                this._LoadingDataThread.Abort();
        }
        #endregion
        #region events
        /// <summary>
        /// Switches the script root between a fixed folder and the techart folder under the tools
        /// root.
        /// </summary>
        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox1.SelectedValue.ToString() == "Project")
            {
                rootPath = string.Format("{0}\\techart", config.mConfig.ToolsRoot);
            }
            else
            {
                rootPath = @"X:\Wildwest";
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            sp.ShowLog();
        }

        private void DLC_PROJECTS_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The items come from a dictionary, so each selected item is a key/value pair whose
            // value is the project.
            KeyValuePair<string, RSG.Base.Configuration.IProject> selectedProject = (KeyValuePair<string, RSG.Base.Configuration.IProject>)this.DLC_PROJECTS.SelectedItem;
            populateViews(selectedProject.Value);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            String result = getDialogResult();
            if (result != null)
            {
                // The list box shows the bound collection, so this check keeps a module from being
                // added twice.
                if (!lb_RunBefore.Items.Contains(result))
                {
                    mScriptLists.OpenList.Add(result);
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            String result = getDialogResult();
            if (result != null)
            {
                if (!lb_RunIdle.Items.Contains(result))
                {
                    mScriptLists.IdleList.Add(result);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            String result = getDialogResult();
            if (result != null)
            {
                if (!lb_RunAfter.Items.Contains(result))
                {
                    mScriptLists.CompletedList.Add(result);
                }
            }
        }

        /// <summary>
        /// Builds a capture script for the selected files and sends it off; the splash covers the
        /// optional sync and the script writing.
        /// </summary>
        private void Button_Click_SendToCapture(object sender, RoutedEventArgs e)
        {
            string[] fbxList = new string[lv_fbxfiles.SelectedItems.Count];
            int index = 0;
            foreach (p4file _p4 in lv_fbxfiles.SelectedItems)
            {
                fbxList[index] = _p4.m_Fullpath;
                index++;
            }

            // The optional sync runs with the splash up, so large syncs show progress.
            StartLoadingData();
            if (chk_snyc.IsChecked.Value)
            {
                p4Utils.sync(fbxList);
            }
            // Clearing first means the temp script holds only this selection.
            CaptureAutomation.clearScript();
            foreach (p4file _p4 in lv_fbxfiles.SelectedItems)
            {
                CaptureAutomation.writeScript(_p4.m_Fullpath);
            }
            CaptureAutomation.writeScriptExit();
            EndLoadingData();
            // HOST must be set before sendtoCapture, which puts it on the command line.
            CaptureAutomation.HOST = comboBox2.SelectedValue.ToString();
            CaptureAutomation.sendtoCapture();
        }

        private void postMessage(string mMessage)
        {
            logger.AppendText(mMessage + "\n");
        }

        /// <summary>
        /// Runs one MotionBuilder session per selected file, one after another; each call blocks
        /// until that session ends or times out.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            foreach (p4file _p4 in lv_fbxfiles.SelectedItems)
            {
                // The depot path gets the drive prefix and is logged to the window before the run.
                string path = string.Format("x:{0}", _p4.m_Fullpath);
                postMessage(path);
                sp.startMB(path, rootPath, mScriptLists);
            }
        }
        #endregion
    }
}
