/*
 * Carries the current error of a sync job as a code, title, description and error type, raising
 * PropertyChanged on each change so bound views update.
 */
using SyncManager.Global.Enums;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace SyncManager.Global.Model
{
    public class SyncJobError : INotifyPropertyChanged
    {
        private string _errorCode;
        private string _title;
        private string _description;
        private SyncJobErrorTypes _jobErrorType;


        public event PropertyChangedEventHandler PropertyChanged;
        public string ErrorCode { get => _errorCode; set { _errorCode = value; NotifyPropertyChanged(); } }
        public string Title { get => _title; set { _title = value; NotifyPropertyChanged(); } }
        public string Description { get => _description; set { _description = value; NotifyPropertyChanged(); } }
        public SyncJobErrorTypes JobErrorType { get => _jobErrorType; set { _jobErrorType = value; NotifyPropertyChanged(); } }


        /// <summary>
        /// Clears the three text fields to empty strings, each raising its own notification;
        /// JobErrorType is left as it was.
        /// </summary>
        public void Reset()
        {
            Title = "";
            Description = "";
            ErrorCode = "";
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
