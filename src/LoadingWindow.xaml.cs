/*
 * Splash window with no logic beyond loading its markup; MainWindow shows it on a thread of its
 * own while capture scripts are written.
 */
using System.Windows;
using System.Windows.Controls;
using RSG.Editor.Controls;
using RSG.Base;

namespace MotionBuilderBatcher
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : RsWindow
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }
    }
}
