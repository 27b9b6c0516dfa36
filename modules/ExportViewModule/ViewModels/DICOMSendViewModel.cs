using System;
using System.ComponentModel;
using System.Threading;

using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ExportViewModule.ExportManagers;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ExportViewModule.ViewModels
{
    #region Delegates
    public delegate void DicomJobCompletedEventHandler(bool isSuccess, string errorMessage);
    #endregion

    /// <summary>
    /// The DICOM send dialog: sends the study's images to the DICOM node entered (AE title, IP, port).
    /// </summary>
    public class DICOMSendViewModel : INotifyPropertyChanged
    {
        #region Field
        private Study _study = null;
        private string _aeTitle = string.Empty;
        private string _ip = string.Empty;
        private int _port = 104;
        private bool _isNotRunning = true;
        private int _sentCount = 0;
        private int _totalCount = 0;
        #endregion

        #region Event
        public event DicomJobCompletedEventHandler SendCompletedEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructor
        public DICOMSendViewModel(Study study)
        {
            _study = study;
        }
        #endregion

        #region Property
        public Study TargetStudy
        {
            get { return _study; }
        }

        public string AETitle
        {
            get { return _aeTitle; }
            set
            {
                _aeTitle = value;
                NotifyPropertyChanged("AETitle");
            }
        }

        public string IP
        {
            get { return _ip; }
            set
            {
                _ip = value;
                NotifyPropertyChanged("IP");
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                NotifyPropertyChanged("Port");
            }
        }

        public bool IsNotRunning
        {
            get { return _isNotRunning; }
            set
            {
                _isNotRunning = value;
                NotifyPropertyChanged("IsNotRunning");
            }
        }

        public int SentCount
        {
            get { return _sentCount; }
            set
            {
                _sentCount = value;
                NotifyPropertyChanged("SentCount");
            }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                NotifyPropertyChanged("TotalCount");
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Starts the send on a worker thread; SendCompletedEvent tells how it ended.
        /// </summary>
        public void StartSend()
        {
            try
            {
                if (!_isNotRunning)
                {
                    return;
                }
                IsNotRunning = false;
                Thread thread = new Thread(new ThreadStart(() => Send()));
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                IsNotRunning = true;
            }
        }

        /// <summary>
        /// Sends every image of the study to the node entered.
        /// </summary>
        public bool Send()
        {
            bool result = false;
            string message = null;
            DicomSendManager manager = new DicomSendManager();

            try
            {
                IsNotRunning = false;
                SentCount = 0;
                manager.SendProgressEvent += new ExportProgressEventHandler(SendProgress);

                if (string.IsNullOrWhiteSpace(_aeTitle) || string.IsNullOrWhiteSpace(_ip))
                {
                    message = "AE title and IP are needed.";
                }
                else
                {
                    result = manager.Send(_study, _aeTitle.Trim(), _ip.Trim(), _port);
                    message = manager.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                message = ex.Message;
            }
            finally
            {
                manager.SendProgressEvent -= new ExportProgressEventHandler(SendProgress);
                IsNotRunning = true;
            }

            if (SendCompletedEvent != null)
            {
                SendCompletedEvent(result, message);
            }
            return result;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Private Method
        private void SendProgress(int sentCount, int totalCount)
        {
            TotalCount = totalCount;
            SentCount = sentCount;
        }
        #endregion
    }
}
