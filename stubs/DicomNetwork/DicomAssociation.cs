// STAND-IN: this file stands in for the DICOM network transport (an association with a remote
// DICOM node: C-STORE to a storage node, Basic Grayscale Print to a DICOM printer). No served
// package speaks DICOM networking, so no connection is opened: every image given to Store or
// Print is written into an outbox folder per target AE (<OutboxRoot>/<called AE>/), and a print
// job gets its own folder there holding its images and a PrintJob.txt with the film layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DicomNetwork
{
    public class DicomAssociation
    {
        private static string _outboxRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DicomOutbox");

        private string _callingAE;
        private string _calledAE;
        private string _host;
        private int _port;

        /// <summary>Folder under which each called AE gets its outbox folder.</summary>
        public static string OutboxRoot
        {
            get { return _outboxRoot; }
            set { _outboxRoot = value; }
        }

        /// <summary>Why the last call failed.</summary>
        public string ErrorMessage { get; private set; }

        public DicomAssociation(string callingAE, string calledAE, string host, int port)
        {
            _callingAE = callingAE;
            _calledAE = calledAE;
            _host = host;
            _port = port;
        }

        /// <summary>Sends one DICOM file (C-STORE).</summary>
        public bool Store(string filePath)
        {
            string folder = OpenOutbox();
            if (folder == null)
            {
                return false;
            }
            if (!File.Exists(filePath))
            {
                ErrorMessage = "File not found: " + filePath;
                return false;
            }
            File.Copy(filePath, Path.Combine(folder, Path.GetFileName(filePath)), true);
            return true;
        }

        /// <summary>Prints the images on films of the given layout ("STANDARD\rows,columns").</summary>
        public bool Print(IList<string> filePaths, string imageDisplayFormat, int copies)
        {
            string folder = OpenOutbox();
            if (folder == null)
            {
                return false;
            }
            string job = Path.Combine(folder, "Print_" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            Directory.CreateDirectory(job);

            StringBuilder text = new StringBuilder();
            text.AppendLine("CallingAE=" + _callingAE);
            text.AppendLine("ImageDisplayFormat=" + imageDisplayFormat);
            text.AppendLine("Copies=" + copies);
            for (int i = 0; i < filePaths.Count; i++)
            {
                if (!File.Exists(filePaths[i]))
                {
                    ErrorMessage = "File not found: " + filePaths[i];
                    return false;
                }
                string name = string.Format("{0:D3}_{1}", i + 1, Path.GetFileName(filePaths[i]));
                File.Copy(filePaths[i], Path.Combine(job, name), true);
                text.AppendLine("ImageBox" + (i + 1) + "=" + name);
            }
            File.WriteAllText(Path.Combine(job, "PrintJob.txt"), text.ToString());
            return true;
        }

        private string OpenOutbox()
        {
            ErrorMessage = null;
            if (string.IsNullOrEmpty(_calledAE) || _calledAE.Length > 16 || string.IsNullOrEmpty(_host) || _port <= 0 || _port > 65535)
            {
                ErrorMessage = string.Format("Cannot reach {0}@{1}:{2}", _calledAE, _host, _port);
                return null;
            }
            string folder = Path.Combine(OutboxRoot, _calledAE.Trim());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
