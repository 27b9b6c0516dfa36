/*
 * Runs the import screen's DICOM import against a SQLite database file and an image volume folder,
 * both inside a temporary folder unique to each test. The constructor selects the server view
 * type, points the SQLite path at the test file and only then creates the SQLite service, so the
 * DataConnector.Handle calls that follow work on the test database; Dispose restores the path and
 * deletes the folder. WriteDicom, also used by ExportTests, writes tiny test images. Import drives
 * Search then Import on the screen's DicomImportViewModel and collects the completed events, and
 * FindPatients and FindStudies read the results back from the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ConfigModule.DatabaseInformation;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ImportViewModule;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// The import screen's DICOM import on a SQLite database and an image volume in a temporary folder.
    /// </summary>
    [Collection("CommonConfig")]
    public class ImportTests : IDisposable
    {
        private readonly string _folder;
        private readonly string _volume;
        private readonly string _oldFile;

        public ImportTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "rioview-import-" + Guid.NewGuid().ToString("N"));
            _volume = Path.Combine(_folder, "volume");
            Directory.CreateDirectory(_volume);

            // The old path is kept so Dispose can restore it for the other tests in the
            // collection.
            _oldFile = DatabaseConfig.Handle.SQLiteFilePath;
            CommonConfig.Handle.SelectedRIOViewType = RIOVIEWTYPE.RIOVIEWSERVER;
            DatabaseConfig.Handle.SQLiteFilePath = Path.Combine(_folder, "test.db");
            // The service is created after the path is set, so it opens the test file.
            DataConnector.Instance.CreateService(SERVICETYPE.SQLite);
        }

        public void Dispose()
        {
            DatabaseConfig.Handle.SQLiteFilePath = _oldFile;
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Writes a small DICOM image (2x2, 16 bit) with the given identity.
        /// </summary>
        internal static void WriteDicom(string path, string patientID, string studyUID, string seriesUID, string sopUID, int number, string modality)
        {
            RayDicomFile file = RayDicomFile.CreateHandle();
            file.PatientID = patientID;
            file.PatientName = "Kim^Minji";
            file.PatientSex = "F";
            file.PatientBirthDate = "19800501";
            file.StudyInstanceUID = studyUID;
            file.StudyDate = "20240102";
            file.SeriesInstanceUID = seriesUID;
            file.SeriesNumber = "1";
            file.Modality = modality;
            file.SOPClassUID = "1.2.840.10008.5.1.4.1.1.1.3";
            file.SOPInstanceUID = sopUID;
            file.InstanceNumber = number.ToString();
            file.SamplesPerPixel = 1;
            file.PhotometricInterpretation = "MONOCHROME2";
            file.Rows = 2;
            file.Columns = 2;
            file.BitsAllocated = 16;
            // Centre 2048 and width 4096 cover 0..4096, the range of the 12 stored bits.
            file.BitsStored = 12;
            file.WindowCenter = 2048;
            file.WindowWidth = 4096;
            file.PixelData = new byte[] { 0, 0, 0, 4, 0, 8, 255, 15 };
            // Callers pass paths whose folders do not exist yet (such as "cd/sub"), so the test
            // relies on Save to create them; the assert stops a test where a write fails.
            Assert.True(file.Save(path));
        }

        // A new database starts with a volume beside the program; the tests use their own instead.
        private void AddActiveVolume()
        {
            // Any active volume is deactivated first, so the volume added here, in the test
            // folder, is the one imports copy into.
            Assert.True(DataConnector.Handle.DeactivateVolume());
            VolumeInformation volume = AdaptorDataFactory.CreateVolumeInformation();
            volume.VolumeName = "Test";
            volume.LocalPath = _volume;
            // VolumeState 1 is what the import tests need for the volume to receive images;
            // ImportWithoutImageVolumeFails deactivates volumes and expects failure.
            volume.VolumeState = 1;
            long volumeID = -1;
            Assert.True(DataConnector.Handle.AddVolume(volume, ref volumeID));
        }

        // The import screen as MainWindowModel joins it: the view model its XAML makes, the completed
        // event, then a search of the folder and the import (run here on the test's thread).
        private static List<long[]> Import(string folder, out bool result)
        {
            List<long[]> completed = new List<long[]>();
            ImportViewModel model = new ImportViewModel();
            // Each completion stores (patient index, study index).
            model.ImporCompletedtEvent += new ImportCompletedEventHandler((p, s) => completed.Add(new[] { p, s }));

            model.DicomImportViewModel.ImportFolder = folder;
            // Search must succeed before Import, which works on the items Search found.
            Assert.True(model.DicomImportViewModel.Search());
            result = model.DicomImportViewModel.Import();
            // Import has returned by now, so the view model must report itself idle again.
            Assert.True(model.DicomImportViewModel.IsNotRunning);
            model.Dispose();
            return completed;
        }

        private static PatientInformation[] FindPatients(string id)
        {
            PatientInformation find = new PatientInformation();
            find.PatientID = id;
            PatientInformation[] found;
            Assert.True(DataConnector.Handle.SearchPatientByPatientInfo(find, SearchMatchingType.FullMatching, out found));
            // A search that finds nothing may leave the array null, so callers always get an
            // array.
            return found ?? new PatientInformation[0];
        }

        private static Study[] FindStudies(long patientIndex)
        {
            Study find = new Study();
            find.PatientIndex = patientIndex;
            Study[] studies;
            Assert.True(DataConnector.Handle.SearchStudy(find, out studies));
            return studies ?? new Study[0];
        }

        [Fact]
        public void FolderOfTwoSeriesIsImportedAndTheSamePatientIsMatchedAfterwards()
        {
            AddActiveVolume();
            string source = Path.Combine(_folder, "cd");
            // Two IO images of one series, a PX image in a subfolder that the search must reach,
            // and a text file that must be skipped without failing the import.
            WriteDicom(Path.Combine(source, "IO1.dcm"), "P100", "1.2.9.1", "1.2.9.1.1", "1.2.9.1.1.1", 1, "IO");
            WriteDicom(Path.Combine(source, "IO2.dcm"), "P100", "1.2.9.1", "1.2.9.1.1", "1.2.9.1.1.2", 2, "IO");
            WriteDicom(Path.Combine(source, "sub", "PX1.dcm"), "P100", "1.2.9.1", "1.2.9.1.2", "1.2.9.1.2.1", 1, "PX");
            File.WriteAllText(Path.Combine(source, "readme.txt"), "not DICOM");

            bool result;
            List<long[]> completed = Import(source, out result);

            Assert.True(result);
            PatientInformation[] patients = FindPatients("P100");
            Assert.Single(patients);
            Assert.Equal("Kim^Minji", patients[0].PatientName);
            Study[] studies = FindStudies(patients[0].PatientIndex.Value);
            Assert.Single(studies);
            Assert.Equal(new DateTime(2024, 1, 2), studies[0].StudyDate.Date);
            Assert.Single(completed);
            // The single completed event carries the new patient's index and the study's index.
            Assert.Equal(new[] { patients[0].PatientIndex.Value, studies[0].StudyIndex }, completed[0]);

            // The study as the viewer loads it: two series, their images copied into the volume.
            Patient patient = new Patient((int)patients[0].PatientIndex.Value, patients[0].PatientID, patients[0].PatientName, patients[0].PatientSex, patients[0].PatientBirth);
            Assert.True(AdaptorDataFactory.SearchPatientInformation(ref patient, -1));
            Study study = patient[0];
            Assert.True(AdaptorDataFactory.SearchStudyInformationForStandAlone(ref study));
            Assert.Equal(new[] { "IO", "PX" }, study.Select(s => s.Modality).OrderBy(m => m).ToArray());
            Series io = study.First(s => s.Modality == "IO");
            Assert.True(AdaptorDataFactory.SearchSeriesInformation(ref io));
            Assert.Equal(new[] { 1, 2 }, io.Select(i => i.InstanceNumber).ToArray());
            // Instance paths now point into the test volume, so the images were copied there, not
            // referenced from the source folder.
            Assert.All(io, i => Assert.StartsWith(_volume, i.ImageServerFullPath));
            RayDicomFile copy = RayDicomFile.CreateHandle();
            Assert.True(copy.Load(io[1].ImageServerFullPath));
            Assert.Equal("1.2.9.1.1.2", copy.SOPInstanceUID);

            // Again with one more study of the same patient: the patient and the images there are not doubled.
            WriteDicom(Path.Combine(source, "CT1.dcm"), "P100", "1.2.9.2", "1.2.9.2.1", "1.2.9.2.1.1", 1, "CT");
            // The same folder is imported again, now with a CT file for a second study, so the
            // first three images are seen a second time.
            completed = Import(source, out result);

            Assert.True(result);
            Assert.Single(FindPatients("P100"));
            studies = FindStudies(patients[0].PatientIndex.Value);
            Assert.Equal(2, studies.Length);
            // One completed event per study in the folder, two this time.
            Assert.Equal(2, completed.Count);
            io = study.First(s => s.Modality == "IO");
            // The IO series is read from the database again; it still has two instances, so the
            // repeated images were not added twice.
            Assert.True(AdaptorDataFactory.SearchSeriesInformation(ref io));
            Assert.Equal(2, io.Count);
        }

        [Fact]
        public void IntraoralSeriesAreNamedTheFMXLayoutOfTheConfiguredSetThatHoldsThem()
        {
            string source = Path.Combine(_folder, "cd");
            // Five IO images in one series plus a PX series, so two import items.
            for (int i = 1; i <= 5; i++)
            {
                WriteDicom(Path.Combine(source, "IO" + i + ".dcm"), "P300", "1.2.6.1", "1.2.6.1.1", "1.2.6.1.1." + i, i, "IO");
            }
            WriteDicom(Path.Combine(source, "PX.dcm"), "P300", "1.2.6.1", "1.2.6.1.2", "1.2.6.1.2.1", 1, "PX");

            ImportViewModel model = new ImportViewModel();
            // The IO item is named after a layout of the chosen set and the PX item gets an empty
            // name.
            model.ResetFMXView(FMXViewMode.FMXView4);
            model.DicomImportViewModel.ImportFolder = source;
            Assert.True(model.DicomImportViewModel.Search());
            Assert.Equal(new[] { "Bitewing7", "" }, model.DicomImportViewModel.ImportItems.Select(i => i.FMXLayout).ToArray());

            // Changing the set renames the items already found, without another search.
            model.ResetFMXView(FMXViewMode.FMXView10);
            Assert.Equal(new[] { "FMX10", "" }, model.DicomImportViewModel.ImportItems.Select(i => i.FMXLayout).ToArray());
        }

        [Fact]
        public void ImportWithoutImageVolumeFails()
        {
            // No volume is active, since AddActiveVolume is not called here, so the import has
            // nowhere to copy images.
            Assert.True(DataConnector.Handle.DeactivateVolume());
            string source = Path.Combine(_folder, "cd");
            WriteDicom(Path.Combine(source, "IO1.dcm"), "P200", "1.2.8.1", "1.2.8.1.1", "1.2.8.1.1.1", 1, "IO");

            bool result;
            Import(source, out result);

            Assert.False(result);
        }
    }
}
