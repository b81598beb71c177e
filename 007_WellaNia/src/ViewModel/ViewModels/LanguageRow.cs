/*
 * Bindable row holding a key, source text, target text and project. Each setter raises
 * PropertyChanged with the property name, even when the value is unchanged. Equality looks only at
 * Key and Project.
 */
using System.ComponentModel;

namespace WellaNia.ViewModel.ViewModels
{
    public class LanguageRow : INotifyPropertyChanged, System.IEquatable<LanguageRow>
    {
        private string _key;
        private string _source;
        private string _target;
        private string _project;

        public LanguageRow()
        {
        }

        /// <summary>
        /// Fields are set directly, so no PropertyChanged is raised, and Project stays null.
        /// </summary>
        public LanguageRow(string key, string source, string target)
        {
            _key = key;
            _source = source;
            _target = target;
        }

        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                OnPropertyChanged("Source");
            }
        }

        public string Target
        {
            get { return _target; }
            set
            {
                _target = value;
                OnPropertyChanged("Target");
            }
        }

        public string Project
        {
            get { return _project; }
            set
            {
                _project = value;
                OnPropertyChanged("Project");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Keys must match, and Project must match unless other's Project is null. So a.Equals(b)
        /// can differ from b.Equals(a), and other must not be null.
        /// </summary>
        public bool Equals(LanguageRow other)
        {
            // string.Equals treats two null keys as equal. Example: if a has Key "K" and Project
            // "P", and b has Key "K" and a null Project, a.Equals(b) is true. b.Equals(a) is
            // false, because "P" does not equal null.
            return string.Equals(other.Key, Key) && (other.Project == null || other.Project.Equals(Project));
        }
    }
}
