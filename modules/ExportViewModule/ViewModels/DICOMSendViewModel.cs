/*
 * Backs the DICOM send dialog. It holds the target node's AE title, IP and port, and stores the
 * study's images there one by one on a background thread. StartSend refuses to start while a send
 * runs; otherwise it hands over to Send, which counts progress in SentCount against TotalCount.
 * Send stops at the first image with no local file or the first failed store. It reports the
 * outcome through SendCompletedEvent after IsNotRunning is true again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using DicomNetwork;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ExportViewModule.ExportManagers;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ExportViewModule.ViewModels
{
    #region Delegates
    /// <summary>
    /// In both the print and the send view models, isSuccess is true exactly when errorMessage is
    /// null.
    /// </summary>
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
        /// <summary>
        /// 104 is the standard DICOM port.
        /// </summary>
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
                // A second start while a send runs is ignored.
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
        /// Sends every image of the study to the node entered; false at the first image that cannot
        /// be read or sent.
        /// </summary>
        public bool Send()
        {
            string message = null;

            try
            {
                IsNotRunning = false;
                // The counters are reset for each send, so progress starts at 0 of the study's
                // image count.
                SentCount = 0;

                List<Instance> instances = CDExportManager.GetStudyInstances(_study);
                TotalCount = instances.Count;
                // The AE title and IP are trimmed, with null turned into empty, before the
                // association is built. The local AE title comes from CommonConfig.
                DicomAssociation association = new DicomAssociation(CommonConfig.Handle.LocalAETitle, (_aeTitle ?? string.Empty).Trim(), (_ip ?? string.Empty).Trim(), _port);

                // A study with no images is a failure, and the foreach below then does nothing.
                if (instances.Count == 0)
                {
                    message = "The study has no images.";
                }
                foreach (Instance instance in instances)
                {
                    string file = CDExportManager.GetLocalFile(instance);
                    if (file == null)
                    {
                        message = string.Format("Image not found. - {0}", instance.ImageServerFullPath);
                        break;
                    }
                    // The first failed store ends the send with the association's error text;
                    // images already stored stay counted in SentCount.
                    if (!association.Store(file))
                    {
                        message = association.ErrorMessage;
                        break;
                    }
                    // Counted only after a successful store, so SentCount is the number of images
                    // for which Store returned true.
                    SentCount = SentCount + 1;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                message = ex.Message;
            }
            finally
            {
                IsNotRunning = true;
            }

            // Raised after IsNotRunning is reset, on the thread that ran Send.
            if (SendCompletedEvent != null)
            {
                SendCompletedEvent(message == null, message);
            }
            return message == null;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
