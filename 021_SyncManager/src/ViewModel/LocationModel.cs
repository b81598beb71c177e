/*
 * Keeps the user's sync locations, saves them to an XML file under the local application data
 * folder, and links each location to the device whose folder holds the same replica id. FetchModel
 * must run first: it sets the folder that LoadLocations and StoreLocations use, subscribes to
 * settings and device changes, loads the stored list, adds the existing Windows library folders,
 * and matches every location to a device. Locations are kept as paths relative to a drive root, so
 * one location can be found on any device. StoreModel drops locations that no library folder and
 * no sync job uses, then saves the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Xml.Serialization;
using AlbeLix.Helper;
using LordaNia.Constants;
using CytaLin;
using TalnoRex;
using JetBrains.Annotations;
using BelnoNix;
using SyncManager.ViewModel.Vo;

namespace SyncManager.ViewModel
{
    public class LocationModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for UserLocations; the setter moves the CollectionChanged handler whenever
        /// the collection is replaced.
        /// </summary>
        private ObservableCollection<LocationVo> _userLocations;
        private const string XmlFileName = "Locations.xml";
        /// <summary>
        /// Static cache shared by all instances, filled on the first read of WindowsSpecialFolders
        /// and never rebuilt.
        /// </summary>
        private static ArrayList _windowsSpecialFolders;


        /// <summary>
        /// Null until FetchModel runs, so a StoreLocations call before that fails in
        /// Directory.CreateDirectory and returns false.
        /// </summary>
        private string FilePath { get; set; }

        public LocationModel()
        {
            // Starting with an empty collection lets the setter attach its handler, so code that
            // reads UserLocations before FetchModel gets an empty list and not null.
            UserLocations = new ObservableCollection<LocationVo>();
        }

        public bool FetchModel()
        {
            // LoadLocations and StoreLocations need this folder, so it must be set before either
            // runs.
            FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AbstractApplication.Information.CompanyName, AbstractApplication.Information.AppName);

            // Removing the handler before adding it keeps a single subscription if FetchModel is
            // called more than once.
            MainViewModel.Instance.Settings.PropertyChanged -= LanguageOnPropertyChanged;
            MainViewModel.Instance.Settings.PropertyChanged += LanguageOnPropertyChanged;

            // Loading comes before the default folders are built, so CreateNewLocation reuses
            // stored entries with the same replica id and does not add duplicates.
            LoadLocations();
            // May add new entries to UserLocations and write the file once for each new folder.
            DefaultWindowsLocations = CreateDefaultWindowsLocations();

            MainViewModel.Instance.DeviceModel.PropertyChanged -= DeviceModelOnPropertyChanged;
            MainViewModel.Instance.DeviceModel.PropertyChanged += DeviceModelOnPropertyChanged;
            
            ConnectAllLocationsToDevices();

            return true;
        }

        private void DeviceModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A change of either state or device list triggers a full re-match of every location.
            if (propertyChangedEventArgs.PropertyName == "CurrentModelState")
                ConnectAllLocationsToDevices();
            else if (propertyChangedEventArgs.PropertyName == "AllDevices")
                ConnectAllLocationsToDevices();
        }

        private void ConnectAllLocationsToDevices()
        {
            foreach (var location in UserLocations)
                ConnectLocationToDevice(location);
        }

        /// <summary>
        /// Only a language change matters here; the views bound to the two location lists are told
        /// to read them again.
        /// </summary>
        private void LanguageOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != "Language")
                return;

            OnPropertyChanged("DefaultWindowsLocations");
            OnPropertyChanged("AllLocations");
        }

        public bool StoreModel()
        {
            // Replacing the collection raises a UserLocations change, and the pruned list is the
            // one written to disk.
            UserLocations = GetUsedUserLocations();
            StoreLocations();
            return true;
        }

        /// <summary>
        /// Each side of the current job is replaced with a registered location when its FolderId is
        /// not a GUID; if registration returns null, the old value stays.
        /// </summary>
        public void CheckLocationsOfCurrentJob()
        {
            MainViewModel.Instance.SyncJobsModel.CurrentJob.LeftLocation = CreateUserLocation(MainViewModel.Instance.SyncJobsModel.CurrentJob.LeftLocation) ??
                       MainViewModel.Instance.SyncJobsModel.CurrentJob.LeftLocation;
            MainViewModel.Instance.SyncJobsModel.CurrentJob.RightLocation = CreateUserLocation(MainViewModel.Instance.SyncJobsModel.CurrentJob.RightLocation) ??
                       MainViewModel.Instance.SyncJobsModel.CurrentJob.RightLocation;
        }

        private LocationVo CreateUserLocation(LocationVo location)
        {
            Guid result;
            // A FolderId that parses as a GUID means the location is already registered, so null
            // is returned and the caller keeps it.
            return Guid.TryParse(location.FolderId, out result) ? null : CreateNewLocation(location);
        }

        /// <summary>
        /// Static, so it works on the shared instance through MainViewModel.Instance. Example:
        /// "D:\Photos\Trips" with root "D:\" gets Path "Photos\Trips" and Name "Trips"; "D:\" alone
        /// gets an empty Path and Name "D:\". It returns null when no replica id can be obtained.
        /// </summary>
        public static LocationVo CreateNewLocation(LocationVo basis)
        {
            var replicaId = TalnoRex.Api.CreateOrGetReplicaId(basis.Path);
            if (replicaId == Guid.Empty) return null;

            // Two paths with the same replica id count as one location, and the stored one is
            // returned unchanged.
            var existingLocation = MainViewModel.Instance.LocationModel.UserLocations.Where(tmp => tmp.FolderId == replicaId.ToString()).FirstOrDefault();
            if (existingLocation != null) return existingLocation;

            var drive = new DirectoryInfo(basis.Path).Root;
            var result = new LocationVo
            {
                Path = basis.Path.Remove(basis.Path.IndexOf(drive.Name, StringComparison.InvariantCulture), drive.Name.Length),
                FolderId = replicaId.ToString()
            };
            if (string.IsNullOrWhiteSpace(result.Path))
                result.Name = drive.Name;
            else result.Name = result.Path.Split(Path.DirectorySeparatorChar).Last();

            // The location is linked to a device before it is added and saved.
            ConnectLocationToDevice(result);
            MainViewModel.Instance.LocationModel.UserLocations.Add(result);
            MainViewModel.Instance.LocationModel.StoreLocations();
            return result;
        }

        private static void ConnectLocationToDevice(LocationVo location)
        {
            // Runs the device match on the GUI thread through ViewHelper.
            ViewHelper.ExecuteOnGuiThread(() => ConnectLocationToDeviceSynchron(location));
        }

        private static void ConnectLocationToDeviceSynchron(LocationVo location)
        {
            try
            {
                // The query runs lazily, so replica ids are read only until the first device whose
                // folder, built from its RootPath plus the relative Path, has this location's
                // FolderId.
                foreach (
                    var device in
                        MainViewModel.Instance.DeviceModel.AllDevices.Select(device => new {device, tmp = Path.GetFullPath(device.RootPath + Path.DirectorySeparatorChar + location.Path)})
                            .Select(t => new {t, hasReplica = TalnoRex.Api.GetReplicaId(t.tmp)})
                            .Where(t => t.hasReplica != Guid.Empty)
                            .Where(t => t.hasReplica.ToString() == location.FolderId)
                            .Select(t => t.t.device))
                {
                    ViewHelper.ExecuteOnGuiThread(() =>
                    {
                        location.DeviceVo = device;
                        location.IsConnected = true;
                        ViewHelper.InvalidateCommands();
                    });
                    // Returning here skips the reset below, which is reached only when no device
                    // matches or an exception was logged.
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Error("ConnectLocationToDeviceSynchron: " + ex);
            }
            location.DeviceVo = null;
            location.IsConnected = false;
        }

        private void FileSystemWatcherOnDeleted(object sender, FileSystemEventArgs fileSystemEventArgs)
        {

        }

        /// <summary>
        /// Every location starts marked unused. The mark is cleared if its path equals a library
        /// folder path with the part up to the first separator removed, which is how
        /// CreateNewLocation stores paths (for example "C:\Users\X\Documents" becomes
        /// "Users\X\Documents"), or if any job uses its FolderId on either side.
        /// </summary>
        private ObservableCollection<LocationVo> GetUsedUserLocations()
        {
            foreach (var location in UserLocations)
            {
                location.NotUsedAnymore = true;

                foreach (var folder in WindowsSpecialFolders)
                {
                    var tmp = Environment.GetFolderPath((Environment.SpecialFolder)folder);
                    // If the path has no separator, IndexOf gives -1 and Substring(0) compares the
                    // whole path.
                    if (string.Equals(tmp.Substring(tmp.IndexOf(Path.DirectorySeparatorChar) + 1), location.Path))
                    {
                        location.NotUsedAnymore = false;
                        break;
                    }
                }

                // The loop only tests whether such a job exists and stops at the first one.
                foreach (var job in MainViewModel.Instance.SyncJobsModel.SyncJobs.Where(job => job.LeftLocation.FolderId == location.FolderId || job.RightLocation.FolderId == location.FolderId))
                {
                    location.NotUsedAnymore = false;
                    break;
                }
            }

            // Dropped locations keep NotUsedAnymore set to true; only the used ones go into the
            // new collection.
            var validLocations = new ObservableCollection<LocationVo>();
            foreach (var location in UserLocations.Where(location => !location.NotUsedAnymore))
                validLocations.Add(location);

            return validLocations;
        }

        /// <summary>
        /// Overwrites the file each time. Any exception gives false, and the writer is closed in
        /// every case.
        /// </summary>
        public bool StoreLocations()
        {
            StreamWriter textWriter = null;
            try
            {
                if (!Directory.Exists(FilePath)) Directory.CreateDirectory(FilePath);
                textWriter = new StreamWriter(Path.Combine(FilePath, XmlFileName), false);
                var serializer = new XmlSerializer(typeof (ObservableCollection<LocationVo>));
                serializer.Serialize(textWriter, UserLocations);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (textWriter != null)
                    textWriter.Dispose();
            }
            return true;
        }

        /// <summary>
        /// If the folder is missing, or the file cannot be read, or it holds no locations,
        /// UserLocations keeps its current content. The method returns true in every case.
        /// </summary>
        private bool LoadLocations()
        {
            StreamReader textReader = null;
            try
            {
                if (!Directory.Exists(FilePath)) return true;

                textReader = new StreamReader(Path.Combine(FilePath, XmlFileName));
                var serializer = new XmlSerializer(typeof (ObservableCollection<LocationVo>));
                var tmp = serializer.Deserialize(textReader) as ObservableCollection<LocationVo>;
                if (tmp == null || tmp.Count == 0)
                    InitilaizeWithNoStoredLocations();
                else
                    UserLocations = tmp;
            }
            catch
            {
                InitilaizeWithNoStoredLocations();
            }
            finally
            {
                if (textReader != null) 
                    textReader.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Each read builds a new list, so changes to that list do not reach UserLocations.
        /// </summary>
        public List<LocationVo> AllLocations
        {
            get
            {
                var result = new List<LocationVo>();
                result.AddRange(UserLocations);
                return result;
            }
        }

        /// <summary>
        /// Set by FetchModel; each entry is the same object that is held in UserLocations.
        /// </summary>
        public ArrayList DefaultWindowsLocations { get; set; }

        /// <summary>
        /// Of Documents, Music, Pictures and Videos, only the folders that exist when it is first
        /// read are kept; a folder that throws is left out.
        /// </summary>
        public static ArrayList WindowsSpecialFolders
        {
            get
            {
                if (_windowsSpecialFolders != null)
                    return _windowsSpecialFolders;

                var all = new ArrayList();
                all.Add(Environment.SpecialFolder.MyDocuments);
                all.Add(Environment.SpecialFolder.MyMusic);
                all.Add(Environment.SpecialFolder.MyPictures);
                all.Add(Environment.SpecialFolder.MyVideos);
                _windowsSpecialFolders = new ArrayList();
                foreach (var folder in all)
                {
                    try
                    {
                        if (Directory.Exists(Environment.GetFolderPath((Environment.SpecialFolder) folder)))
                            _windowsSpecialFolders.Add(folder);
                    }
                    catch (Exception)
                    {
                        
                    }
                }

                return _windowsSpecialFolders;
            }
        }

        /// <summary>
        /// Folders for which CreateNewLocation returns null are left out of the result.
        /// </summary>
        private static ArrayList CreateDefaultWindowsLocations()
        {
            var result = new ArrayList();
            foreach (var folder in WindowsSpecialFolders)
            {
                var location = new LocationVo
                {
                    Path = Environment.GetFolderPath((Environment.SpecialFolder)folder),
                };
                var tmp = CreateNewLocation(location);
                if (tmp != null)
                   result.Add(tmp);
            }
            return result;
        }

        private void InitilaizeWithNoStoredLocations()
        {
        }

        /// <summary>
        /// Equals stops a second event for the same collection; a null value would throw when the
        /// handler is attached.
        /// </summary>
        public ObservableCollection<LocationVo> UserLocations
        {
            get { return _userLocations; }
            private set
            {
                if (Equals(value, _userLocations)) return;
                if (_userLocations != null)
                    _userLocations.CollectionChanged -= UserLocationsOnCollectionChanged;
                _userLocations = value;
                _userLocations.CollectionChanged += UserLocationsOnCollectionChanged;
                OnPropertyChanged();
            }
        }

        private void UserLocationsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // AllLocations copies UserLocations, so every change to the collection is reported as
            // a change of AllLocations.
            OnPropertyChanged("AllLocations");
        }

        // The event that is fired when any child property changes its value
        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate first keeps it from turning null between the check and the
            // call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
