/*
 * Starts the application: Main builds the App, sets a theme and ends the app when the main window
 * closes, then hands control to the base class, which creates MainWindow through CreateMainWindow.
 */
using System;
using System.Windows;
using RSG.Editor.Controls;

namespace MotionBuilderBatcher
{
    internal class App : RsApplication
    {
        public override string AuthorEmailAddress
        {
            get { return "tools.author@mail.example"; }
        }

        public override string UniqueName
        {
            get { return "Cutscene Batcher"; }
        }

        /// <summary>
        /// Asks the base class to keep the window layout between runs.
        /// </summary>
        protected override bool MakeLayoutPersistent
        {
            get { return true; }
        }

        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.SetTheme(ApplicationTheme.ShadowBlue);
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            RsApplication.OnEntry(app, ApplicationMode.Standard);
        }

        protected override Window CreateMainWindow()
        {
            return new MainWindow();
        }
    }
}
