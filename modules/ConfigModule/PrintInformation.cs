using System.Xml.Serialization;

namespace Ray.Aproject.ConfigModule
{
    /// <summary>
    /// A printer entry of CommonConfig.PrintInfoList; DICOM printers are DicomPrintInformation.
    /// </summary>
    [XmlInclude(typeof(DicomPrintInformation))]
    public class PrintInformation
    {
        #region Properties

        public bool IsDicomPrint { get; set; }

        #endregion
    }

    /// <summary>
    /// A DICOM printer (print SCP): its AE title, address, bits stored and film layout.
    /// </summary>
    public class DicomPrintInformation : PrintInformation
    {
        #region Properties

        public string TargetAE { get; set; }

        public string TargetIP { get; set; }

        public int TargetPort { get; set; }

        public int BitStored { get; set; }

        public int FilmRows { get; set; }

        public int FilmColumns { get; set; }

        #endregion

        #region Constructor

        public DicomPrintInformation()
        {
            IsDicomPrint = true;
        }

        public DicomPrintInformation(string targetAE, string targetIP, int targetPort, int bitStored, int filmRows, int filmColumns, bool isDicomPrint)
        {
            TargetAE = targetAE;
            TargetIP = targetIP;
            TargetPort = targetPort;
            BitStored = bitStored;
            FilmRows = filmRows;
            FilmColumns = filmColumns;
            IsDicomPrint = isDicomPrint;
        }

        #endregion
    }
}
