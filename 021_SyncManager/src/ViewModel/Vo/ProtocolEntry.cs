/*
 * Describes one protocol line: an entry type, the affected path, and a localized label and icon
 * chosen from the type for display. The icons are loaded once in the static constructor from pack
 * URIs and are shared by all entries. Any type other than Copied or Deleted gets the error label
 * and the error image.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SyncManager.ViewModel.Vo
{
    public class ProtocolEntry
    {
        private static BitmapImage _copiedImage;
        private static BitmapImage _deletedImage;
        private static BitmapImage _errorImage;

        /// <summary>
        /// Runs once, before the first use of the class. BitmapImage requires its UriSource to be
        /// set between BeginInit and EndInit.
        /// </summary>
        static ProtocolEntry()
        {
            _copiedImage = new BitmapImage();
            _copiedImage.BeginInit();
            _copiedImage.UriSource = new Uri("pack://application:,,,/SyncManager;component/Resources/Icons/Protocol/arrow.png");
            _copiedImage.EndInit();

            _deletedImage = new BitmapImage();
            _deletedImage.BeginInit();
            _deletedImage.UriSource = new Uri("pack://application:,,,/SyncManager;component/Resources/Icons/Protocol/close.png");
            _deletedImage.EndInit();

            _errorImage = new BitmapImage();
            _errorImage.BeginInit();
            _errorImage.UriSource = new Uri("pack://application:,,,/SyncManager;component/Resources/Icons/Protocol/close.png");
            _errorImage.EndInit();

        }

        public ProtocolEntryType ProtocolEntryType { get; set; }

        /// <summary>
        /// Looks the label up on every read.
        /// </summary>
        public string TypeString
        {
            get
            {
                if (this.ProtocolEntryType == ProtocolEntryType.Copied)
                {
                    // Returns null when there is no running WPF Application, when the key is
                    // missing, or when the resource is not a string.
                    return Application.Current?.TryFindResource("Protocol.Copied") as string;
                }

                if (this.ProtocolEntryType == ProtocolEntryType.Deleted)
                {
                    return Application.Current?.TryFindResource("Protocol.Deletion") as string;
                }

                return Application.Current?.TryFindResource("Protocol.Errors") as string;
            }
        }

        public ImageSource Image
        {
            get
            {
                if (this.ProtocolEntryType == ProtocolEntryType.Copied)
                {
                    return _copiedImage;
                }

                if (this.ProtocolEntryType == ProtocolEntryType.Deleted)
                {
                    return _deletedImage;
                }

                return _errorImage;
            }
        }

        public string Path { get; set; }
    }
}
