/*
 * Tests the thumbnail panel view model and the view toolbar, each run against a new SQLite file in
 * a temporary folder. AddPatient writes a patient and, for each year given, a study on 1 January
 * with one IO series. That series holds as many images as the year's last digit. AddPatient then
 * returns a Patient that can be inserted into the panel. Tests subscribe to the panel's events to
 * record what it raises, then check the order of thumbnails, the current selection, rejection,
 * refresh, closing, and a study added later. The toolbar test records the layout and mode events
 * its buttons raise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ConfigModule.DatabaseInformation;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// The thumbnail panel on a SQLite database in a temporary folder, and the view toolbar.
    /// </summary>
    [Collection("CommonConfig")]
    public class ViewTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so the old path and thumbnail type
        /// are read before anything is changed. Dispose restores both.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rioview-view-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldFile = DatabaseConfig.Handle.SQLiteFilePath;
        private readonly ThumbnailType _oldType = CommonConfig.Handle.ThumbnailType;

        public ViewTests()
        {
            Directory.CreateDirectory(_folder);
            CommonConfig.Handle.SelectedRIOViewType = RIOVIEWTYPE.RIOVIEWSERVER;
            AdministratorConfig.Handle.IsUpload = false;
            DatabaseConfig.Handle.SQLiteFilePath = Path.Combine(_folder, "test.db");
            DataConnector.Instance.CreateService(SERVICETYPE.SQLite);
        }

        public void Dispose()
        {
            DatabaseConfig.Handle.SQLiteFilePath = _oldFile;
            CommonConfig.Handle.ThumbnailType = _oldType;
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        // A patient with one IO series of the given image count per study date.
        private static Patient AddPatient(string id, params int[] years)
        {
            PatientInformation info = AdaptorDataFactory.CreatePatientInformation();
            info.PatientID = id;
            info.PatientName = "Lee^" + id;
            long index = -1;
            Assert.True(DataConnector.Handle.AddPatient(info, null, ref index));
            foreach (int year in years)
            {
                Study study = new Study();
                study.PatientIndex = index;
                study.StudyDate = new DateTime(year, 1, 1);
                long studyIndex = -1;
                Assert.True(DataConnector.Handle.AddStudy(study, ref studyIndex));
                Series series = new Series();
                series.StudyIndex = studyIndex;
                series.Modality = "IO";
                long seriesID = -1;
                Assert.True(DataConnector.Handle.AddSeries(series, ref seriesID));
                // The image count is the year's last digit: 2021 gives one image, 2022 two, 2023
                // three and 2024 four.
                for (int i = 1; i <= year % 10; i++)
                {
                    InstanceInformation image = new InstanceInformation();
                    image.SeriesID = seriesID;
                    image.InstanceNumber = i;
                    image.ImagePath = i + ".dcm";
                    long instanceID = -1;
                    Assert.True(DataConnector.Handle.AddInstance(image, ref instanceID));
                }
            }
            // The Patient carries the database index cast to int, with -1 and DateTime.MinValue
            // for the remaining constructor arguments.
            return new Patient((int)index, id, info.PatientName, -1, DateTime.MinValue);
        }

        [Fact]
        public void OpenedPatientsShowTheirSeriesNewestFirstAndTheMenuAndClicksRaiseTheMainWindowsEvents()
        {
            // Series thumbnails give one thumbnail per series, which here means one per study.
            CommonConfig.Handle.ThumbnailType = ThumbnailType.SERIES;
            PatientsThumbnailViewModel panel = new PatientsThumbnailViewModel();
            // Each SeriesSelectionChanged adds its two flags, so the last entry reflects the
            // latest selection. With the newest of three current the pair is (true, false), and
            // with the oldest current it is (false, true).
            List<bool[]> steps = new List<bool[]>();
            List<object> raised = new List<object>();
            panel.SeriesSelectionChanged += (older, newer) => steps.Add(new[] { older, newer });
            panel.PatientSelectionChanged += p => raised.Add(p);
            panel.ClosePatientEvent += p => raised.Add("closed " + p.TargetPatient.PatientID);
            panel.ViewOpendEvent += (index, series, instance) => raised.Add(series);
            // The test's handler marks the series' study deleted in the database. The later
            // assertions show the thumbnail gone after that.
            panel.RejectThumbnailEvent += item => DataConnector.Handle.EditStudyForDelete(item.TargetSeries.Parent.StudyIndex, true);
            panel.RefreshCompleted += () => raised.Add("refreshed");

            // The years are given out of order, and the panel lists the studies newest first:
            // 2023, 2022, 2021.
            panel.InsertPatient(AddPatient("V1", 2021, 2023, 2022), false);
            PatientThumbnailViewModel first = panel.CurrentPatient;
            Assert.Equal(new[] { 2023, 2022, 2021 }, first.TargetImages.Select(t => t.TargetSeries.Parent.StudyDate.Year));
            Assert.Same(first.TargetImages[0], first.CurrentThumbnail);
            Assert.Equal(new[] { true, false }, steps.Last());

            // Two steps older from index 0 reach index 2, the oldest of three.
            first.OlderSeries();
            first.OlderSeries();
            Assert.Equal(2, first.CurrentIndex);
            Assert.Equal(new[] { false, true }, steps.Last());

            // A double click opens the thumbnail's series in a free view (index 0).
            panel.OpenThumbnail(first.TargetImages[1], 0);
            Assert.Same(first.TargetImages[1].TargetSeries, raised.Last());
            // Opening also makes that thumbnail current, moving the index from 2 to 1.
            Assert.Equal(1, first.CurrentIndex);

            // A rejected series' thumbnail is gone once the handler has marked it deleted.
            panel.MenuCommand(first.TargetImages[0], "Reject");
            // The 2023 series was at index 0. After it is rejected, the list is 2022, 2021, and
            // the current thumbnail is the 2022 series.
            Assert.Equal(new[] { 2022, 2021 }, first.TargetImages.Select(t => t.TargetSeries.Parent.StudyDate.Year));
            Assert.Equal(2022, first.CurrentThumbnail.TargetSeries.Parent.StudyDate.Year);

            // Image thumbnails after a refresh: one per image of the remaining series.
            CommonConfig.Handle.ThumbnailType = ThumbnailType.INSTANCE;
            panel.RefreshPatients();
            // The remaining series are 2022 with two images and 2021 with one, so there are three
            // image thumbnails.
            Assert.Equal(3, first.TargetImages.Count);
            Assert.Equal("refreshed", raised.Last());

            // A second patient becomes current; closing it makes the first current again.
            panel.InsertPatient(AddPatient("V2", 2024), true);
            Assert.Equal("V2", panel.CurrentPatient.TargetPatient.PatientID);
            // Inserting with true makes the new patient current while keeping the first one open.
            Assert.Equal(2, panel.TargetPatients.Count);
            panel.ClosePatient(panel.CurrentPatient.TargetPatient);
            Assert.Same(first, panel.CurrentPatient);
            // The last two events are the first patient's selection, raised as it becomes current
            // again, and then the close event. The selection change is therefore raised before
            // ClosePatientEvent.
            Assert.Equal(new object[] { first, "closed V2" }, raised.Skip(raised.Count - 2));
            // Only the first patient is still open after the close.
            Assert.Equal(1, panel.PatientsCount);
        }

        [Fact]
        public void StudyWhoseWorklistEntryWasRejectedIsNotShown()
        {
            CommonConfig.Handle.ThumbnailType = ThumbnailType.SERIES;
            PatientsThumbnailViewModel panel = new PatientsThumbnailViewModel();
            Patient patient = AddPatient("V3", 2021, 2022);
            Study[] studies;
            // The studies are read back to find the 2022 study's index, because AddPatient returns
            // no study indexes.
            Assert.True(DataConnector.Handle.SearchStudy(new Study { PatientIndex = patient.PatientIndex }, out studies));
            MWLInformation mwl = AdaptorDataFactory.CreateMWLInformation();
            mwl.PatientIndex = patient.PatientIndex;
            mwl.StudyIndex = studies.First(s => s.StudyDate.Year == 2022).StudyIndex;
            // A worklist entry marked rejected and linked to the 2022 study. It is added before
            // the patient is inserted, and the panel then shows only the 2021 study.
            mwl.IsReject = true;
            long mwlIndex;
            Assert.True(DataConnector.Handle.AddTempMWL(mwl, out mwlIndex));

            panel.InsertPatient(patient, false);
            Assert.Equal(new[] { 2021 }, panel.CurrentPatient.TargetImages.Select(t => t.TargetSeries.Parent.StudyDate.Year));
        }

        [Fact]
        public void ViewToolbarButtonsRaiseTheLayoutAndModesTheViewsAndPrintRead()
        {
            ViewToolbarViewModel toolbar = new ViewToolbarViewModel();
            List<object> raised = new List<object>();
            toolbar.ViewLayoutChanged += layout => raised.Add((LayoutType)layout);
            toolbar.FMXLayoutSelectionChanged += mode => raised.Add(mode);
            toolbar.IsFMXViewModeChanged += isFMX => raised.Add(isFMX);

            // Two views side by side: the multi view, the thumbnail menu and the multi print read Layout1x2.
            toolbar.ButtonClick("Layout2x1");
            // SelectedLayout holds the button's own value, Layout2x1, while the event carries
            // Layout1x2.
            Assert.Equal(ViewToolbarViewModel.SelectedMultiLayout.Layout2x1, toolbar.SelectedLayout);
            toolbar.ButtonClick("Layout2x2");
            toolbar.IsCameraOneLayout = true;
            toolbar.SelectedFMXLayoutMode = FMXViewMode.FMXView10;
            toolbar.ButtonClick("SwitchView");

            // Events in order: Layout2x1 gives Layout1x2, Layout2x2 gives Layout4x4, and setting
            // IsCameraOneLayout gives LayoutIvoryCameraOne. Setting the FMX view mode gives FMX10,
            // and SwitchView gives true for the FMX view mode.
            Assert.Equal(new object[] { LayoutType.Layout1x2, LayoutType.Layout4x4, LayoutType.LayoutIvoryCameraOne, FMXMode.FMX10, true }, raised);
            Assert.Equal(FMXMode.FMX10, toolbar.SelectedFMXMode);
            Assert.True(toolbar.IsFMXViewMode);
        }

        [Fact]
        public void AStudyAddedAfterAnAcquisitionIsReadAndTheViewsAreToldEvenByAnUnknownIndex()
        {
            CommonConfig.Handle.ThumbnailType = ThumbnailType.SERIES;
            PatientsThumbnailViewModel panel = new PatientsThumbnailViewModel();
            Patient patient = AddPatient("V3", 2021);
            panel.InsertPatient(patient, false);
            // Subscribed after the insert, so only the loads caused by AddNewStudy are recorded.
            List<PatientThumbnailViewModel> loaded = new List<PatientThumbnailViewModel>();
            panel.PatientLoadCompleted += p => loaded.Add(p);

            // A 2024 study with one IO series and one image is written straight to the database
            // after the patient is already open in the panel.
            Study study = new Study();
            study.PatientIndex = patient.PatientIndex;
            study.StudyDate = new DateTime(2024, 1, 1);
            long studyIndex = -1;
            Assert.True(DataConnector.Handle.AddStudy(study, ref studyIndex));
            Series series = new Series();
            series.StudyIndex = studyIndex;
            series.Modality = "IO";
            long seriesID = -1;
            Assert.True(DataConnector.Handle.AddSeries(series, ref seriesID));
            InstanceInformation image = new InstanceInformation();
            image.SeriesID = seriesID;
            image.InstanceNumber = 1;
            image.ImagePath = "1.dcm";
            long instanceID = -1;
            Assert.True(DataConnector.Handle.AddInstance(image, ref instanceID));

            // AddNewStudy returns the study it read for that index, and as the newest study it
            // becomes the current thumbnail.
            Assert.Equal(studyIndex, panel.AddNewStudy(patient.PatientIndex, (int)studyIndex).StudyIndex);
            Assert.Equal(2024, panel.CurrentPatient.CurrentThumbnail.TargetSeries.Parent.StudyDate.Year);
            // The capture call passes what the program returned, which names no study.
            Assert.Null(panel.AddNewStudy(patient.PatientIndex, int.MaxValue));
            // Both calls, including the one whose index names no study, raise PatientLoadCompleted
            // for the current patient.
            Assert.Equal(new[] { panel.CurrentPatient, panel.CurrentPatient }, loaded);
        }
    }
}
