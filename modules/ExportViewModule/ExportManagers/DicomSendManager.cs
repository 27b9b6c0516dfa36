using System;
using System.Collections.Generic;

using DicomNetwork;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule;

namespace Ray.Aproject.ExportViewModule.ExportManagers
{
    /// <summary>
    /// Sends the images of a study to a DICOM node (AE title, IP, port).
    /// </summary>
    public class DicomSendManager
    {
        #region Field
        private string _errorMessage = null;
        #endregion

        #region Event
        public event ExportProgressEventHandler SendProgressEvent;
        #endregion

        #region Property
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Sends every image of the study; false at the first image that cannot be read or sent.
        /// </summary>
        public bool Send(Study study, string aeTitle, string ip, int port)
        {
            _errorMessage = null;

            try
            {
                List<Instance> instances = GetStudyInstances(study);
                if (instances.Count == 0)
                {
                    _errorMessage = "The study has no images.";
                    return false;
                }

                DicomAssociation association = new DicomAssociation(CommonConfig.Handle.LocalAETitle, aeTitle, ip, port);

                for (int i = 0; i < instances.Count; i++)
                {
                    string file = CDExportManager.GetLocalFile(instances[i]);
                    if (file == null)
                    {
                        _errorMessage = string.Format("Image not found. - {0}", instances[i].ImageServerFullPath);
                        return false;
                    }

                    if (!association.Store(file))
                    {
                        _errorMessage = association.ErrorMessage;
                        return false;
                    }

                    if (SendProgressEvent != null)
                    {
                        SendProgressEvent(i + 1, instances.Count);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                _errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The images of the study, series by series; series not loaded yet are read first.
        /// </summary>
        public static List<Instance> GetStudyInstances(Study study)
        {
            List<Instance> result = new List<Instance>();

            if (study == null)
            {
                return result;
            }

            for (int i = 0; i < study.Count; i++)
            {
                Series series = study[i];
                if (series.Count == 0)
                {
                    AdaptorDataFactory.SearchSeriesInformation(ref series);
                }
                result.AddRange(series);
            }

            return result;
        }
        #endregion
    }
}
