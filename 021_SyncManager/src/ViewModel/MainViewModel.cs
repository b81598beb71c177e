/*
 * Holds the one shared view model that creates the settings, device, location and sync-job models.
 * Nothing is loaded in the constructor; Initialise loads settings, then locations, then jobs, and
 * sets up the close command, and Finalise stores them in the same order.
 */
using BelnoNix.ViewModel;
using SyncManager.Model;
using SyncManager.ViewModel.Commands;

namespace SyncManager.ViewModel
{
    public class MainViewModel : BaseMainViewModel
    {
        /// <summary>
        /// Kept as object so it can be passed by ref to the XML storer, which may replace it.
        /// </summary>
        private object _settings;
        /// <summary>
        /// Created when the type is first used; the other models reach each other through it.
        /// </summary>
        public static MainViewModel Instance = new MainViewModel();

        public Settings Settings { get { return (Settings) _settings; } }
        public LocationModel LocationModel { get; set; }
        public SyncJobsModel SyncJobsModel { get; set; }
        public DeviceModel DeviceModel { get; private set; }

        private MainViewModel()
        {
            FiniteStateMaschiene = new StateMaschiene();
            _settings = new Settings();
            DeviceModel = new DeviceModel();
            LocationModel = new LocationModel();
            SyncJobsModel = new SyncJobsModel();
        }

        public void Initialise()
        {
            // Settings must be loaded before LocationModel.FetchModel subscribes to them;
            // otherwise that handler would stay on an object that this call replaces.
            BelnoNix.Model.Api.XmlModelStorer.FetchModel(ref _settings, AppInformation);

            Settings.Language = Settings.Language ?? new LordaNia.ViewModels.LanguageViewModel();
            LocationModel.FetchModel();
            SyncJobsModel.FetchModel();

            CloseCommand.FsmFireEventCommand = new BelnoNix.ViewModel.Commands.FsmFireEventCommand
            {
                Fsm = FiniteStateMaschiene,
                CommandParameter = Events.HideApplication
            };
        }

        public void Finalise()
        {
            BelnoNix.Model.Api.XmlModelStorer.StoreModel(ref _settings, AppInformation);
            // Pruning reads SyncJobsModel.SyncJobs, so locations are stored while the jobs are
            // still loaded.
            LocationModel.StoreModel();
            SyncJobsModel.StoreModel();
        }
    }
}
