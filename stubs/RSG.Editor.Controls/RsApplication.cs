// Stand-in for the outside RSG.Editor.Controls library, which can't be had here: the application
// base and window types that the batcher derives from. Themes are not rebuilt.
using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace RSG.Editor.Controls
{
    public enum ApplicationTheme
    {
        ShadowBlue
    }

    public enum ApplicationMode
    {
        Standard
    }

    public class RsWindow : Window
    {
    }

    public class RsMainWindow : RsWindow
    {
    }

    /// <summary>
    /// Runs the application with the window that CreateMainWindow returns as its main window, and
    /// keeps that window's layout between runs when MakeLayoutPersistent is true.
    /// </summary>
    public abstract class RsApplication : Application
    {
        public abstract string AuthorEmailAddress { get; }

        public abstract string UniqueName { get; }

        protected virtual bool MakeLayoutPersistent
        {
            get { return false; }
        }

        protected abstract Window CreateMainWindow();

        /// <summary>
        /// Takes the theme choice; this stand-in applies no theme.
        /// </summary>
        public void SetTheme(ApplicationTheme theme)
        {
        }

        public static void OnEntry(RsApplication app, ApplicationMode mode)
        {
            Window window = app.CreateMainWindow();
            if (app.MakeLayoutPersistent)
            {
                string layoutFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    app.UniqueName + ".layout");
                LoadLayout(window, layoutFile);
                window.Closing += (sender, e) => SaveLayout(window, layoutFile);
            }

            app.Run(window);
        }

        /// <summary>
        /// Puts back the position, size and state saved as "left top width height state".
        /// </summary>
        private static void LoadLayout(Window window, string layoutFile)
        {
            if (!File.Exists(layoutFile))
                return;

            string[] parts = File.ReadAllText(layoutFile).Split(' ');
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = double.Parse(parts[0], CultureInfo.InvariantCulture);
            window.Top = double.Parse(parts[1], CultureInfo.InvariantCulture);
            window.Width = double.Parse(parts[2], CultureInfo.InvariantCulture);
            window.Height = double.Parse(parts[3], CultureInfo.InvariantCulture);
            window.WindowState = (WindowState)Enum.Parse(typeof(WindowState), parts[4]);
        }

        private static void SaveLayout(Window window, string layoutFile)
        {
            Rect bounds = window.RestoreBounds;
            File.WriteAllText(layoutFile, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4}",
                bounds.Left, bounds.Top, bounds.Width, bounds.Height, window.WindowState));
        }
    }
}
