/*
 * Three observable lists of Python module names bound to the window's list boxes; startProcess
 * imports them at idle, on open and after open.
 */
using System.Collections.ObjectModel;

namespace MotionBuilderBatcher
{
    public class scriptLists
    {
        public ObservableCollection<string> IdleList;
        public ObservableCollection<string> OpenList;
        public ObservableCollection<string> CompletedList;

        public scriptLists()
        {
            IdleList = new ObservableCollection<string>();
            OpenList = new ObservableCollection<string>();
            CompletedList = new ObservableCollection<string>();
        }
    }
}
