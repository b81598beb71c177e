/*
 * Refreshes the LogItemsSource collection view once a minute so that newly logged items appear.
 * The System.Timers timer fires on a worker thread, so the refresh is marshalled to the dispatcher
 * captured when the view was constructed.
 */
using System;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace SyncManager.View.Views
{
    /// <summary>
    /// LogView.xaml
    /// </summary>
    public partial class LogView : UserControl
    {
       
        private Dispatcher dispatcher;
        
        private Timer timer;

        public LogView()
        {
            InitializeComponent();
            dispatcher = Dispatcher.CurrentDispatcher;
            timer = new Timer(60 * 1000);
            timer.Elapsed += OnTimedEvent;
            timer.Enabled = true;
        }

        private void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            // Until the log is initialized, each tick only writes a console line.
            if (MinoDor.AbstractApplication.Log.IsInitialized)
            {
                dispatcher.Invoke(() =>
                {
                    if (((CollectionViewSource) FindResource("LogItemsSource")).View != null)
                        ((CollectionViewSource) FindResource("LogItemsSource")).View.Refresh();
                });
            }
            else
                Console.WriteLine("log is not initialized: Logview.xaml:52");

        }
    }
}
