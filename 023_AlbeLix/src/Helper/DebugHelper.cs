using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace AlbeLix.Helper
{
    public static class DebugHelper
    {
        /// <summary>
        /// True while a view is shown in the XAML designer.
        /// </summary>
        public static bool IsDesignTime()
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        /// <summary>
        /// Lets a task run on without waiting for it; a fault is written to the debug output.
        /// </summary>
        public static void FireAndForget(Task task)
        {
            task?.ContinueWith(t => Debug.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
