/*
 * Holds one folder path for a bound view, starting as an empty string, and raises PropertyChanged
 * on every set so the view shows the current value.
 */
using System.ComponentModel;

namespace Ray.Aproject.UtilityModule.ViewModels
{
    /// <summary>
    /// The folder chosen in ShowDriveView (where the SQLite data and images go).
    /// </summary>
    public class ShowDriveViewModel : INotifyPropertyChanged
    {
        #region Field
        private string _localPath = string.Empty;
        #endregion

        #region Property
        public string LocalPath
        {
            get
            {
                return _localPath;
            }
            set
            {
                // The value is stored as given, null included, with no check on the path, and
                // every set notifies, even with the same value.
                _localPath = value;
                NotifyPropertyChanged("LocalPath");
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
