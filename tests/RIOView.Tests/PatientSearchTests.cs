/*
 * Runs the patient search view model against a new SQLite file for each test. The constructor
 * saves the shared config values it changes, points the database path into a unique temporary
 * folder and then creates the SQLite service. Dispose writes the saved values back and deletes the
 * folder. Each test seeds rows through AddPatient, builds a PatientViewModel, and calls Search,
 * which starts SearchMethod and polls IsSearchable until the background search ends. FoundIDs then
 * reads the sorted result. The cases cover the ID matching modes, date ranges, a search whose
 * database cannot be opened, editing and finding a patient again, and deletion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ConfigModule.DatabaseInformation;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.PatientViewModule.ViewModels;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// The patient search screen's view model on a SQLite database in a temporary folder.
    /// CommonConfig and the data connector are shared, so these run in the config tests' collection.
    /// </summary>
    [Collection("CommonConfig")]
    public class PatientSearchTests : IDisposable
    {
        /// <summary>
        /// Unique for each instance because of the GUID in its name. xUnit builds a new instance
        /// for each test, so every test starts with an empty database file.
        /// </summary>
        private readonly string _folder;
        /// <summary>
        /// Read before the constructor changes anything. Dispose writes these back so later tests
        /// in the shared collection see the settings they had before. PatientNameFormat is saved
        /// here although only a test changes it.
        /// </summary>
        private readonly string _oldFile;
        private readonly IDSearchMatchingType _oldMatching;
        private readonly DefaultPatientSearchType _oldDefaultSearch;
        private readonly bool _oldFullName;
        private readonly PATIENTNAMEFORMAT _oldNameFormat;

        public PatientSearchTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "rioview-patient-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);

            _oldFile = DatabaseConfig.Handle.SQLiteFilePath;
            _oldMatching = CommonConfig.Handle.IDSearchMatchingType;
            _oldDefaultSearch = CommonConfig.Handle.DefaultPatientSearch;
            _oldFullName = CommonConfig.Handle.IsPatientNameDisplayFull;
            _oldNameFormat = CommonConfig.Handle.PatientNameFormat;

            // The database path is set before the SQLite service is created, so the service is
            // created with this test's file already in place.
            CommonConfig.Handle.SelectedRIOViewType = RIOVIEWTYPE.RIOVIEWSERVER;
            // With no default date range, a new view model's search is limited by what the test
            // fills in, such as the ID in the matching cases.
            CommonConfig.Handle.DefaultPatientSearch = DefaultPatientSearchType.None;
            CommonConfig.Handle.IDSearchMatchingType = IDSearchMatchingType.MidLikeMatching;
            CommonConfig.Handle.IsPatientNameDisplayFull = true;
            DatabaseConfig.Handle.SQLiteFilePath = Path.Combine(_folder, "test.db");
            DataConnector.Instance.CreateService(SERVICETYPE.SQLite);
        }

        public void Dispose()
        {
            DatabaseConfig.Handle.SQLiteFilePath = _oldFile;
            CommonConfig.Handle.IDSearchMatchingType = _oldMatching;
            CommonConfig.Handle.DefaultPatientSearch = _oldDefaultSearch;
            CommonConfig.Handle.IsPatientNameDisplayFull = _oldFullName;
            CommonConfig.Handle.PatientNameFormat = _oldNameFormat;
            // Only IOException is caught. In that case the folder stays in the temp directory and
            // the test still passes.
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Adds a patient with a fixed birth date and, when studyDate is given, one study for it.
        /// It returns the patient index the connector writes into the ref argument. The study UID
        /// is built from that index, so it differs between patients in one database. A false result
        /// from either insert fails the test at once.
        /// </summary>
        private static long AddPatient(string id, string name, DateTime? studyDate)
        {
            PatientInformation info = new PatientInformation();
            info.PatientID = id;
            info.PatientName = name;
            info.PatientSex = 0;
            info.PatientBirth = new DateTime(1980, 5, 1);
            long index = -1;
            Assert.True(DataConnector.Handle.AddPatient(info, null, ref index));

            if (studyDate.HasValue)
            {
                Study study = new Study();
                study.PatientIndex = index;
                study.StudyDate = studyDate.Value;
                study.StudyInstanceUID = "1.2.3." + index;
                long studyIndex = -1;
                Assert.True(DataConnector.Handle.AddStudy(study, ref studyIndex));
            }
            return index;
        }

        // SearchMethod searches on its own thread; the caller waits on IsSearchable as MainWindowModel does.
        private static void Search(PatientViewModel model)
        {
            model.SearchMethod();
            // The 20-second limit turns a search that never sets IsSearchable back into a failed
            // assertion instead of a hung test run. The loop sleeps 10 ms between reads.
            Stopwatch watch = Stopwatch.StartNew();
            while (!model.IsSearchable)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "the search never ended");
                Thread.Sleep(10);
            }
        }

        private static string[] FoundIDs(PatientViewModel model)
        {
            // Sorting lets the assertions compare the results as a set, whatever order the view
            // model lists them in. The expected arrays are written in this sorted order.
            return model.Patients.Select(p => p.PatientID).OrderBy(id => id).ToArray();
        }

        /// <summary>
        /// The four seeded IDs are searched with "123". Mid matching finds it anywhere, giving
        /// three IDs. Pre matching finds IDs ending in it, giving AB123. Post matching finds IDs
        /// starting with it, giving 123CD. Full matching needs the whole ID, so "123" finds
        /// nothing, while "ab123" finds AB123, which shows that full matching ignores case. Q9
        /// never matches.
        /// </summary>
        [Theory]
        [InlineData(IDSearchMatchingType.MidLikeMatching, "123", new[] { "123CD", "AB123", "X123Y" })]
        [InlineData(IDSearchMatchingType.PreLikeMatching, "123", new[] { "AB123" })]
        [InlineData(IDSearchMatchingType.PostLikeMatching, "123", new[] { "123CD" })]
        [InlineData(IDSearchMatchingType.FullMatching, "123", new string[0])]
        [InlineData(IDSearchMatchingType.FullMatching, "ab123", new[] { "AB123" })]
        public void SearchByIDMatchesAsConfigured(IDSearchMatchingType matching, string id, string[] expected)
        {
            AddPatient("AB123", "Park^Jisoo", null);
            AddPatient("X123Y", "Choi^Mina", null);
            AddPatient("123CD", "Han^Sora", null);
            AddPatient("Q9", "Yoon^Dae", null);
            // Overrides the MidLike value the constructor set, for this case only. Dispose
            // restores the original value.
            CommonConfig.Handle.IDSearchMatchingType = matching;

            PatientViewModel model = new PatientViewModel();
            model.ID = id;
            Search(model);

            Assert.Equal(expected, FoundIDs(model));
        }

        [Fact]
        public void SearchByDateRangeUsesTheNewestStudyDate()
        {
            // OLD has a study in January 2019, MARCH one at 15:00 on 10 March 2020, and NEW has no
            // study.
            AddPatient("OLD", "Old^Patient", new DateTime(2019, 1, 5));
            AddPatient("MARCH", "March^Patient", new DateTime(2020, 3, 10, 15, 0, 0));
            AddPatient("NEW", "New^Patient", null);

            // The CurrentMonth default fills this month: only the patient registered now, without studies, is in it.
            CommonConfig.Handle.DefaultPatientSearch = DefaultPatientSearchType.CurrentMonth;
            PatientViewModel model = new PatientViewModel();
            Search(model);
            Assert.Equal(new[] { "NEW" }, FoundIDs(model));

            // The end day is included whatever the study's time of day.
            model.StartDate = new DateTime(2020, 3, 1);
            model.EndDate = new DateTime(2020, 3, 10);
            // MARCH's study is at 15:00, while EndDate holds midnight of the same day, so this
            // passes only when the whole end day counts. OLD's 2019 study and NEW, which has no
            // study, fall outside the range.
            Search(model);
            Assert.Equal(new[] { "MARCH" }, FoundIDs(model));

            // ClearMethod leaves no date limit at all. The next search finds all three patients,
            // including OLD and MARCH, which the current-month default left out at first.
            model.ClearMethod();
            Search(model);
            Assert.Equal(new[] { "MARCH", "NEW", "OLD" }, FoundIDs(model));
        }

        [Fact]
        public void FailedSearchLeavesSearchableAndKeepsResults()
        {
            AddPatient("P1", "Lee^Ana", null);
            PatientViewModel model = new PatientViewModel();
            Search(model);
            Assert.Single(model.Patients);

            // A database file under a plain file cannot be opened.
            string blocker = Path.Combine(_folder, "blocker");
            File.WriteAllText(blocker, "x");
            // The new path puts the database under the file "blocker", a folder that cannot exist.
            // The model keeps the results of its earlier search, and Dispose restores the original
            // path.
            DatabaseConfig.Handle.SQLiteFilePath = Path.Combine(blocker, "test.db");

            // The failed search must still end with IsSearchable true, or Search would hit its
            // 20-second limit. The list from the earlier search is kept, not cleared.
            Search(model);
            Assert.True(model.IsSearchable);
            Assert.Equal(new[] { "P1" }, FoundIDs(model));
        }

        [Fact]
        public void ModifiedPatientIsFoundByItsNewNameAndSelected()
        {
            // The index is kept to build Patient objects for the same database row later in the
            // test.
            long index = AddPatient("P7", "Lee^Old", new DateTime(2020, 3, 10));
            AddPatient("P8", "Kim^Other", null);
            PatientViewModel model = new PatientViewModel();
            Patient modified = null;
            // Records the patient passed to ModifyPatientInEvent so it can be compared with the
            // selection.
            model.ModifyPatientInEvent += p => modified = p;

            model.ID = "P7";
            Search(model);
            model.SelectedItem = model.Patients.Single();
            // The Edit fields are filled after BeginModifyMethod. ModifyPatientMethod then saves
            // them and raises the event with the selected item itself, not a copy, as Assert.Same
            // checks.
            model.BeginModifyMethod();
            model.EditName = "Kim^Minsu";
            model.EditID = "P7-A";
            Assert.True(model.ModifyPatientMethod());
            Assert.Same(model.SelectedItem, modified);
            // With full-name display on, the caret between name parts is shown as a space.
            Assert.Equal("Kim Minsu", modified.DisplayName);

            // A three-part name (surname^given^middle) in the surname-first display formats.
            CommonConfig.Handle.IsPatientNameDisplayFull = false;
            // Built directly instead of read from the database. DisplayName is read after each
            // format change, and the same object gives two results, so it follows the config at
            // the moment it is read. Under SURNAME_MIDDLENAME_GIVENNAME the third part comes
            // before the second.
            Patient threeParts = new Patient((int)index, "P7-A", "Kim^Minsu^Jae", 0, DateTime.MinValue);
            CommonConfig.Handle.PatientNameFormat = PATIENTNAMEFORMAT.SURNAME_GIVENNAME_MIDDLENAME;
            Assert.Equal("Kim Minsu Jae", threeParts.DisplayName);
            CommonConfig.Handle.PatientNameFormat = PATIENTNAMEFORMAT.SURNAME_MIDDLENAME_GIVENNAME;
            Assert.Equal("Kim Jae Minsu", threeParts.DisplayName);
            // Full display is switched back for the search steps below. The name format that is
            // still changed is restored by Dispose.
            CommonConfig.Handle.IsPatientNameDisplayFull = true;

            // The steps MainWindowModel.SearchPatient takes: clear, fill name and ID, search, select.
            CommonConfig.Handle.DefaultPatientSearch = DefaultPatientSearchType.CurrentMonth;
            // CurrentMonth is set before the new model is built, and ClearMethod then removes that
            // range. This lets the patient be found, although its only study is in 2020.
            model = new PatientViewModel();
            model.ClearMethod();
            // The name is typed in lower case with a space instead of the caret, and the ID is the
            // old "P7" while the stored ID is now "P7-A". The result shows that both still match,
            // the ID through the MidLike matching set in the constructor. P8 is left out by the
            // name.
            model.Name = "kim minsu";
            model.ID = "P7";
            Search(model);
            // The Patient passed in is a new object carrying the same index. The selection is
            // checked by PatientIndex, so it need not be the object from the list.
            model.SearchSelectPatientMethod(new Patient((int)index, "P7-A", "Kim^Minsu", 0, new DateTime(1980, 5, 1)));

            Assert.Equal(new[] { "P7-A" }, FoundIDs(model));
            Assert.Equal(index, model.SelectedItem.PatientIndex);

            // The surname from before the edit no longer matches, so the same ID search with this
            // name finds nothing.
            model.Name = "Old";
            Search(model);
            Assert.Empty(model.Patients);
        }

        [Fact]
        public void DeleteMarksStudiesDeletedAndDropsThePatient()
        {
            // One patient with one study, so the unfiltered search returns a single row to select.
            long index = AddPatient("D1", "Gone^Soon", new DateTime(2020, 3, 10));
            PatientViewModel model = new PatientViewModel();
            Patient deleted = null;
            // Records the patient that DeletePatientEvent reports.
            model.DeletePatientEvent += p => deleted = p;

            Search(model);
            model.SelectedItem = model.Patients.Single();
            Assert.True(model.DeletePatientMethod());

            Assert.Equal(index, deleted.PatientIndex);
            Assert.Empty(model.Patients);
            Study find = new Study();
            find.PatientIndex = index;
            Study[] studies;
            // When looked up by the deleted patient's index, the study search still reports
            // success but returns no studies.
            Assert.True(DataConnector.Handle.SearchStudy(find, out studies));
            Assert.Empty(studies);
            // A new search against the database confirms the patient is gone there too, not only
            // from the list.
            Search(model);
            Assert.Empty(model.Patients);
        }
    }
}
