using System;
using System.Collections.Generic;

using DicomNetwork;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ExportViewModule.ExportManagers
{
    /// <summary>
    /// Prints images on a DICOM printer: as many films as the printer's layout (rows x columns) needs.
    /// </summary>
    public class DicomPrintManager
    {
        #region Field
        private string _errorMessage = null;
        #endregion

        #region Property
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
        #endregion

        #region Public Method
        public bool Print(IList<Instance> instances, DicomPrintInformation printer, int rows, int columns, int copies)
        {
            _errorMessage = null;

            try
            {
                if (instances == null || instances.Count == 0 || printer == null)
                {
                    _errorMessage = "Nothing to print.";
                    return false;
                }

                rows = Math.Max(1, rows);
                columns = Math.Max(1, columns);
                int perFilm = rows * columns;
                string displayFormat = string.Format("STANDARD\\{0},{1}", columns, rows);

                DicomAssociation association = new DicomAssociation(CommonConfig.Handle.LocalAETitle, printer.TargetAE, printer.TargetIP, printer.TargetPort);
                List<string> film = new List<string>();

                for (int i = 0; i < instances.Count; i++)
                {
                    string file = CDExportManager.GetLocalFile(instances[i]);
                    if (file == null)
                    {
                        _errorMessage = string.Format("Image not found. - {0}", instances[i].ImageServerFullPath);
                        return false;
                    }
                    film.Add(file);

                    if (film.Count == perFilm || i == instances.Count - 1)
                    {
                        if (!association.Print(film, displayFormat, Math.Max(1, copies)))
                        {
                            _errorMessage = association.ErrorMessage;
                            return false;
                        }
                        film.Clear();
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
        #endregion
    }
}
