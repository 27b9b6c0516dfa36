/*
 * Exercises the CD export view model and the DICOM send view model against one study whose image
 * files are written into a temporary folder unique to each test. The constructor creates that
 * folder and saves the static `DicomAssociation.OutboxRoot`; Dispose puts the outbox back and
 * deletes the folder. MakeStudy builds the patient, study, series and instance tree and writes
 * each image only to its volume path, so an export must fetch it to the local path first.
 * FilesUnder turns whatever was written into sorted, slash-separated relative paths, so the
 * asserts do not depend on the separator or on enumeration order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DicomNetwork;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ExportViewModule.ExportManagers;
using Ray.Aproject.ExportViewModule.ViewModels;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// The CD export screen and the DICOM send dialog on a patient whose images are files in a temporary folder.
    /// </summary>
    [Collection("CommonConfig")]
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Guid in "N" form gives 32 hex digits without dashes; xUnit makes a new instance per
        /// test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder;
        /// <summary>
        /// OutboxRoot is static and the send test changes it, so the old value is kept here and
        /// restored in Dispose.
        /// </summary>
        private readonly string _oldOutbox;

        public ExportTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "rioview-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            _oldOutbox = DicomAssociation.OutboxRoot;
        }

        public void Dispose()
        {
            DicomAssociation.OutboxRoot = _oldOutbox;
            // An IOException while deleting is swallowed, so leftover files do not turn a passed
            // test into a failure.
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        // A patient with one study of two series (IO with `ioCount` images, PX with one). The images are in
        // the "volume" folder; their local copies (ImagePath) do not exist yet.
        private Study MakeStudy(int ioCount)
        {
            Patient patient = new Patient(7, "P7", "Lee^Jun", 0, new DateTime(1990, 1, 1));
            Study study = new Study();
            study.StudyIndex = 3;
            study.StudyDate = new DateTime(2024, 1, 2);
            patient.Add(study);

            string[] modalities = { "IO", "PX" };
            for (int s = 0; s < 2; s++)
            {
                Series series = new Series();
                series.SeriesID = 10 + s;
                series.SeriesNumber = s + 1;
                series.Modality = modalities[s];
                study.Add(series);

                // Series 0 (IO) gets `ioCount` instances and series 1 (PX) exactly one;
                // MakeStudy(2) yields SOP UIDs 1.2.7.0.1, 1.2.7.0.2 and 1.2.7.1.1, which are also
                // the file names the asserts expect.
                for (int i = 1; i <= (s == 0 ? ioCount : 1); i++)
                {
                    string sop = string.Format("1.2.7.{0}.{1}", s, i);
                    Instance instance = new Instance();
                    // s * 100 + i keeps instance IDs distinct across series: 1 and 2 for IO, 101
                    // for PX.
                    instance.InstanceID = s * 100 + i;
                    instance.InstanceNumber = i;
                    instance.ImageServerFullPath = Path.Combine(_folder, "volume", sop + ".dcm");
                    instance.ImagePath = Path.Combine(_folder, "local", sop + ".dcm");
                    ImportTests.WriteDicom(instance.ImageServerFullPath, "P7", "1.2.7", "1.2.7." + s, sop, i, series.Modality);
                    series.Add(instance);
                }
            }
            return study;
        }

        private static string[] FilesUnder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }
            // Substring(folder.Length + 1) drops the root folder and the separator after it, so
            // "…/outbox/PACS/x.dcm" becomes "PACS/x.dcm".
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1).Replace('\\', '/')).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void ExportedSeriesFilesLandInThePatientStudySeriesTree()
        {
            Study study = MakeStudy(2);
            string target = Path.Combine(_folder, "export");
            List<bool> menuEvents = new List<bool>();

            CDExportViewModel model = new CDExportViewModel();
            // Every enable or disable of the export menu is recorded; at the end the list must be
            // a single false, so adding the series raised nothing and RemoveAll raised one event.
            model.ExportMenuButtonEnableEvent += new CDExportViewModel.ExportMenuButtonEnableEventHandler(e => menuEvents.Add(e));
            // MainWindowModel adds copies of the thumbnails' series and checks the list first.
            model.AddSeries((Series)study[0].Clone());
            // A clone was added, yet the original must be found, so the list's Contains has to
            // match a series to its copy.
            Assert.True(model.ExportSeriesList.Contains(study[0]));
            Assert.False(model.IsPanoCephOnly);
            model.ExportPath = target;

            // Export runs to the end on this thread and returns its outcome as an ExportResult.
            Assert.Equal(ExportResult.Completed, model.Export());

            // Folders are built as {ID}_{name}/{yyyyMMdd}_{StudyIndex}/{SeriesNumber}_{Modality}:
            // study date 2024-01-02 with index 3 gives "20240102_3", series number 1 with IO gives
            // "1_IO". Only the IO series was added, so no PX file appears.
            Assert.Equal(new[] { "P7_Lee Jun/20240102_3/1_IO/1.2.7.0.1.dcm", "P7_Lee Jun/20240102_3/1_IO/1.2.7.0.2.dcm" }, FilesUnder(target));
            // The images were fetched from the volume to their local path on the way.
            Assert.True(File.Exists(study[0][0].ImagePath));
            Assert.True(model.IsNotRunning);

            model.RemoveAll();
            Assert.Empty(model.ExportSeriesList);
            Assert.Equal(new[] { false }, menuEvents);
        }

        [Fact]
        public void ExportCancelledAfterTheFirstFileStopsThere()
        {
            Study study = MakeStudy(3);
            string target = Path.Combine(_folder, "export");

            CDExportViewModel model = new CDExportViewModel();
            // Both series are added, so up to four files (three IO, one PX) could be written if
            // the export were not cancelled.
            model.AddSeries(study[0]);
            model.AddSeries(study[1]);
            model.ExportPath = target;
            // The handler cancels as soon as ExportedCount reports 1, so exactly one file may be
            // left in the target.
            model.PropertyChanged += new PropertyChangedEventHandler((s, e) =>
            {
                if (e.PropertyName == "ExportedCount" && model.ExportedCount == 1)
                {
                    model.CancelMethod();
                }
            });

            Assert.Equal(ExportResult.Cancelled, model.Export());

            Assert.Single(FilesUnder(target));
            Assert.True(model.IsNotRunning);
        }

        [Fact]
        public void ExportOfAMissingImageFails()
        {
            Study study = MakeStudy(1);
            // The volume copy is removed and the local copy was never written, so the image has no
            // source at all.
            File.Delete(study[0][0].ImageServerFullPath);

            CDExportViewModel model = new CDExportViewModel();
            model.AddSeries(study[0]);
            model.ExportPath = Path.Combine(_folder, "export");

            Assert.Equal(ExportResult.Failed, model.Export());
        }

        [Fact]
        public void SendLeavesTheStudysFilesInTheTargetOutbox()
        {
            Study study = MakeStudy(2);
            // The outbox is redirected into the temporary folder; Dispose restores the old root.
            DicomAssociation.OutboxRoot = Path.Combine(_folder, "outbox");

            // The send model is given the whole study, so both series are sent.
            DICOMSendViewModel model = new DICOMSendViewModel(study);
            model.AETitle = "PACS";
            model.IP = "127.0.0.1";
            model.Port = 11112;

            Assert.True(model.Send());

            // Sent files land flat in a folder named after the AE title, one per SOP UID: two IO
            // images and one PX, three in all.
            Assert.Equal(new[] { "PACS/1.2.7.0.1.dcm", "PACS/1.2.7.0.2.dcm", "PACS/1.2.7.1.1.dcm" }, FilesUnder(DicomAssociation.OutboxRoot));
            Assert.Equal(3, model.SentCount);
        }
    }
}
