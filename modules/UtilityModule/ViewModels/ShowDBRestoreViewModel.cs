/*
 * Lists the files of the automatic and manual backup folders for a restore choice. Setting either
 * folder path announces the change and rebuilds DbBackupFiles from both folders, newest write time
 * first. The collection object is never replaced, so a bound list sees items removed and added
 * rather than a new collection. SelectedDbBackupFile only stores and announces the choice. It is
 * not cleared or checked against the list when the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Ray.Aproject.LogModule;

namespace Ray.Aproject.UtilityModule.ViewModels
{
    /// <summary>
    /// The database backup files found in the automatic and the manual backup folders, newest
    /// first; SelectedDbBackupFile is the one chosen to restore.
    /// </summary>
    public class ShowDBRestoreViewModel : INotifyPropertyChanged
    {
        #region Field
        private string _autoBackupPath = string.Empty;
        private string _manualBackupPath = string.Empty;
        private string _selectedDbBackupFile = null;
        private ObservableCollection<string> _dbBackupFiles = new ObservableCollection<string>();
        #endregion

        #region Property
        public string AutoBackupPath
        {
            get
            {
                return _autoBackupPath;
            }
            set
            {
                _autoBackupPath = value;
                NotifyPropertyChanged("AutoBackupPath");
                // Each set rescans both folders, even when the value is unchanged.
                RefreshBackupFiles();
            }
        }

        public string ManualBackupPath
        {
            get
            {
                return _manualBackupPath;
            }
            set
            {
                _manualBackupPath = value;
                NotifyPropertyChanged("ManualBackupPath");
                RefreshBackupFiles();
            }
        }

        /// <summary>
        /// Full paths of the backup files of both folders, newest first.
        /// </summary>
        public ObservableCollection<string> DbBackupFiles
        {
            get
            {
                return _dbBackupFiles;
            }
        }

        public string SelectedDbBackupFile
        {
            get
            {
                return _selectedDbBackupFile;
            }
            set
            {
                _selectedDbBackupFile = value;
                NotifyPropertyChanged("SelectedDbBackupFile");
            }
        }
        #endregion

        #region Method
        private void RefreshBackupFiles()
        {
            try
            {
                List<FileInfo> files = new List<FileInfo>();

                // An empty or missing folder is skipped, so with both unset the list ends up
                // empty.
                foreach (string folder in new string[] { _autoBackupPath, _manualBackupPath })
                {
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        // Every file is taken, whatever its name or extension.
                        files.AddRange(new DirectoryInfo(folder).GetFiles());
                    }
                }

                // The list is cleared only after both folders were read, so a folder that throws
                // while listing leaves the previous list as it was.
                _dbBackupFiles.Clear();
                // OrderByDescending keeps ties in their read order, so for equal write times the
                // automatic folder's files come first.
                foreach (FileInfo file in files.OrderByDescending(f => f.LastWriteTime))
                {
                    _dbBackupFiles.Add(file.FullName);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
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
