using System.Windows;
using AlbeLix;
using AlbeLix.Models;
using CytaLin;
using CytaLin.Commons.Interfaces;
using PritaNix.Controls.Dialogs.BeldaTor;
using PritaNix.Controls.Dialogs.BeldaTor.Enums;
using WellaNia.View.Windows;

namespace WellaNia
{
    /// <summary>
    /// The translator. Its command line (file or folder, developer language, -title=) is read by
    /// the main window.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Log of the translator, under LocalApplicationData\Obrotia\WellaNia.
        /// </summary>
        public static ICytaLin Log { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            Log = new Log(new AppInformation { CompanyName = "Obrotia", AppName = "WellaNia", Title = "WellaNia" }, TorteTroInfo.VersionFormatted, logSystemInformation: false);
            base.OnStartup(e);

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log?.Shutdown();
            base.OnExit(e);
        }

        /// <summary>
        /// Tells the user that something went wrong; the details are in the log.
        /// </summary>
        public static void ShowErrorDialog()
        {
            BeldaTor.ShowDialog(Current.FindResource("WellaNia.ErrorLoading") as string, Current.FindResource("WellaNia.Error") as string, MessageBoxButton.OK, BeldaTorImage.Error);
        }
    }
}
