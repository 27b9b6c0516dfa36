/*
 * Tests the data layer through DataConnector, AdaptorDataFactory, the SQLite backup manager and
 * the server check. They use a SQLite file in a temporary folder and, for the theory and the
 * server check, a local PostgreSQL database. Each test gets a new instance: the constructor saves
 * the database and server settings it changes, points them at the temporary file and the test
 * database, and selects the SQLite service. Dispose selects SQLite again and puts the saved values
 * back. The helpers build PatientInformation through the factory, add and search patients, and set
 * up the active storage volume that image paths and uploads are resolved against.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ConfigModule.DatabaseInformation;
using Ray.Aproject.DataStructureModule;
using Ray.Aproject.DicomAdaptorModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// The data service on a SQLite file in a temporary folder and on the PostgreSQL server of this machine
    /// (127.0.0.1, database rioview_test). The settings and the connector are shared, so these run in the
    /// config tests' collection.
    /// </summary>
    [Collection("CommonConfig")]
    public class DataTests : IDisposable
    {
        /// <summary>
        /// This folder holds the SQLite file, the test volumes and the copied files for one test,
        /// and Dispose removes it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rioview-data-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These values are read before the constructor changes them, so Dispose can restore the
        /// shared settings. The port is kept because the server check changes it.
        /// </summary>
        private readonly string _oldFile = DatabaseConfig.Handle.SQLiteFilePath;
        private readonly string _oldDatabase = DatabaseConfig.Handle.DatabaseName;
        private readonly string _oldUser = DatabaseConfig.Handle.UserName;
        private readonly string _oldPassword = DatabaseConfig.Handle.Password;
        private readonly int _oldPort = DatabaseConfig.Handle.Port;
        private readonly string _oldServer = CommonConfig.Handle.SQLServerIP;

        public DataTests()
        {
            Directory.CreateDirectory(_folder);
            // Runs as the server type, with upload turned off and the SQL server address pointing
            // at this machine.
            CommonConfig.Handle.SelectedRIOViewType = RIOVIEWTYPE.RIOVIEWSERVER;
            CommonConfig.Handle.SQLServerIP = "127.0.0.1";
            AdministratorConfig.Handle.IsUpload = false;
            DatabaseConfig.Handle.SQLiteFilePath = Path.Combine(_folder, "aproject.db");
            DatabaseConfig.Handle.DatabaseName = "rioview_test";
            DatabaseConfig.Handle.UserName = "rioview";
            DatabaseConfig.Handle.Password = "rioview";
            // The service is created after the settings, so it uses the temporary file; tests that
            // never call CreateService run on this SQLite service.
            DataConnector.Instance.CreateService(SERVICETYPE.SQLite);
        }

        public void Dispose()
        {
            // The service is switched back before the settings are restored, so a test that ended
            // on PostgreSQL does not leave that service selected.
            DataConnector.Instance.CreateService(SERVICETYPE.SQLite);
            DatabaseConfig.Handle.SQLiteFilePath = _oldFile;
            DatabaseConfig.Handle.DatabaseName = _oldDatabase;
            DatabaseConfig.Handle.UserName = _oldUser;
            DatabaseConfig.Handle.Password = _oldPassword;
            DatabaseConfig.Handle.Port = _oldPort;
            CommonConfig.Handle.SQLServerIP = _oldServer;
            // An IOException while deleting leaves the folder behind instead of failing the test.
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        [Theory]
        [InlineData(SERVICETYPE.SQLite)]
        [InlineData(SERVICETYPE.Postgresql)]
        public void PatientAddedAndFoundByIdAndNameWithEachMatchingType(SERVICETYPE service)
        {
            // The theory runs the whole test once per service, so both services must give the same
            // search results.
            DataConnector.Instance.CreateService(service);
            // A fresh ID per run, a letter and ten hex digits, keeps rows left in the PostgreSQL
            // database by earlier runs from matching the exact searches.
            string id = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            long index = AddPatient(id, "Hong^Gildong" + id, new DateTime(1980, 5, 6), (int)PatientSex.Male);
            Assert.True(index > 0);
            // The second patient's ID starts with the first one's, so prefix searches on the first
            // ID find both while exact searches find one.
            AddPatient(id + "X", "Other^Person" + id, new DateTime(1990, 1, 1), (int)PatientSex.Female);

            // Takes six characters from inside the ID. For T followed by abcdef1234 this is
            // bcdef1, which both IDs contain but neither equals.
            string middle = id.Substring(2, 6);
            Assert.Equal(new[] { id }, Ids(Search(id, null, SearchMatchingType.All)));
            Assert.Equal(new[] { id }, Ids(Search(id, null, SearchMatchingType.FullMatching)));
            // PostLikeMatching treats the value as a prefix, PreLikeMatching as a suffix and
            // MidLikeMatching as a part anywhere, while All and FullMatching need the whole value.
            // The suffix and middle results are filtered to this run's IDs because other rows can
            // match too.
            Assert.Equal(new[] { id, id + "X" }, Ids(Search(id, null, SearchMatchingType.PostLikeMatching)));
            Assert.Equal(new[] { id + "X" }, Ids(Search("X", null, SearchMatchingType.PreLikeMatching)).Where(p => p.Contains(id)));
            Assert.Equal(new[] { id, id + "X" }, Ids(Search(middle, null, SearchMatchingType.MidLikeMatching)).Where(p => p.Contains(id)));
            Assert.Empty(Search(middle, null, SearchMatchingType.FullMatching));

            Assert.Equal(new[] { id }, Ids(Search(null, "Hong^Gildong" + id, SearchMatchingType.All)));
            // For names, the full match is case-sensitive, since the lowercase name finds nothing,
            // while the three like matchings ignore case.
            Assert.Empty(Search(null, "hong^gildong" + id, SearchMatchingType.FullMatching));
            Assert.Equal(new[] { id }, Ids(Search(null, "hong", SearchMatchingType.PostLikeMatching)).Where(p => p.Contains(id)));
            Assert.Equal(new[] { id }, Ids(Search(null, "GILDONG" + id, SearchMatchingType.PreLikeMatching)));
            Assert.Equal(new[] { id + "X" }, Ids(Search(null, "person" + id, SearchMatchingType.MidLikeMatching)));

            // The existence check compares every given field, ignoring case when asked.
            PatientInformation exist = Info(id, "HONG^GILDONG" + id);
            exist.PatientBirth = new DateTime(1980, 5, 6);
            PatientInformation[] found;
            // The final true asks for case to be ignored, so the uppercase name still finds the
            // patient added above, together with its birth date.
            Assert.True(DataConnector.Handle.SearchPatientByPatientInfo(exist, SearchMatchingType.All, out found, true));
            Assert.Equal(index, found.Single().PatientIndex);
            exist.PatientSex = (int)PatientSex.Female;
            // With the sex changed the call still returns true but finds nothing: the return value
            // tells that the search ran, and the array tells whether anything matched.
            Assert.True(DataConnector.Handle.SearchPatientByPatientInfo(exist, SearchMatchingType.All, out found, true));
            Assert.Empty(found);

            // A deleted patient is no longer found; a date range finds patients by their newest study.
            Assert.True(DataConnector.Handle.EditPatientForDelete(index, true));
            Assert.Empty(Search(id, null, SearchMatchingType.FullMatching));
            Study study = new Study();
            long studyIndex = -1;
            // The second patient is still there and gets a study at a set time of day, for the
            // date range searches below.
            PatientInformation other = Search(id + "X", null, SearchMatchingType.FullMatching).Single();
            study.PatientIndex = other.PatientIndex.Value;
            study.StudyDate = new DateTime(2001, 2, 3, 10, 0, 0);
            Assert.True(DataConnector.Handle.AddStudy(study, ref studyIndex));
            // Both patients match the ID prefix, but the first one is deleted, so only the second
            // is found. The range covers one day at both ends and still includes a study whose
            // time is later than midnight.
            Assert.True(DataConnector.Handle.SearchPatientByPatientInfo(Info(id, null), SearchMatchingType.PostLikeMatching, new DateTime(2001, 2, 3), new DateTime(2001, 2, 3), out found));
            Assert.Equal(id + "X", found.Single().PatientID);
            // A start one day after the study with no end date leaves the study out, and the call
            // still returns true with an empty array.
            Assert.True(DataConnector.Handle.SearchPatientByPatientInfo(Info(id, null), SearchMatchingType.PostLikeMatching, new DateTime(2001, 2, 4), null, out found));
            Assert.Empty(found);
        }

        [Fact]
        public void PatientTreeFilledFromDatabase()
        {
            // This test runs on the SQLite service chosen in the constructor.
            long index = AddPatient("TREE1", "Tree^Patient", new DateTime(1970, 1, 1), (int)PatientSex.Female);
            string volume = Path.Combine(_folder, "volume");
            // Instance image paths are stored relative to the active volume, and the full path
            // checked later is this folder joined with them.
            SetActiveVolume(volume);

            long[] studies = new long[2];
            for (int s = 0; s < 2; s++)
            {
                Study study = new Study();
                study.PatientIndex = index;
                // Study 0 is dated a year after study 1, so the oldest-first order puts studies[1]
                // before studies[0].
                study.StudyDate = new DateTime(2020 - s, 1, 1);
                study.StudyInstanceUID = "1.2." + s;
                Assert.True(DataConnector.Handle.AddStudy(study, ref studies[s]));
            }
            Series series = new Series();
            series.StudyIndex = studies[0];
            series.Modality = "IO";
            series.BodyPartExamined = "JAW";
            long seriesID = -1;
            Assert.True(DataConnector.Handle.AddSeries(series, ref seriesID));
            long[] instances = new long[3];
            // Instances are added in reverse, instance number 3 first and 1 last, so a result in
            // instance number order differs from the order they were inserted.
            for (int i = 2; i >= 0; i--)
            {
                InstanceInformation info = new InstanceInformation();
                info.SeriesID = seriesID;
                info.InstanceNumber = i + 1;
                info.ImagePath = Path.Combine("Images", i + ".dcm");
                info.Tag = "<Tag><Windowing><Width>400</Width><Center>200</Center></Windowing></Tag>";
                Assert.True(DataConnector.Handle.AddInstance(info, ref instances[i]));
            }
            // The middle instance is marked deleted and must be missing from both the loaded
            // series and the modality search.
            Assert.True(DataConnector.Handle.EditInstanceForDelete(instances[1], true));

            Patient patient = new Patient((int)index, "TREE1", "Tree^Patient", (int)PatientSex.Female, new DateTime(1970, 1, 1));
            // Passing -1 loads all of the patient's studies into the Patient given by ref.
            Assert.True(AdaptorDataFactory.SearchPatientInformation(ref patient, -1));
            // Oldest study first.
            Assert.Equal(new[] { studies[1], studies[0] }, patient.Select(s => s.StudyIndex));
            // patient[1] is the newer study, studies[0], and the only one with a series; the two
            // calls below fill its series and then that series' instances.
            Study first = patient[1];
            Assert.True(AdaptorDataFactory.SearchStudyInformationForStandAlone(ref first));
            Series loaded = patient[1][0];
            Assert.True(AdaptorDataFactory.SearchSeriesInformation(ref loaded));

            // The loaded objects link back up the tree, from instance to series and from series to
            // study to the same Patient object.
            Assert.Same(patient, loaded.Parent.Parent);
            Assert.Equal("IO", loaded.Modality);
            // The result is instance numbers 1 and 3 in that order, because number 2 was deleted.
            Assert.Equal(new[] { instances[0], instances[2] }, loaded.Select(i => i.InstanceID));
            Assert.Same(loaded, loaded[0].Parent);
            // The body part was set only on the series, so the instance's value comes from its
            // series.
            Assert.Equal("JAW", loaded[0].BodyPartExamined);
            Assert.Equal(Path.Combine(volume, "Images", "0.dcm"), loaded[0].ImageServerFullPath);
            // ImagePath is replaced with the full path, which is the volume folder joined with the
            // stored relative path.
            Assert.Equal(loaded[0].ImageServerFullPath, loaded[0].ImagePath);

            InstanceInformation[] byModality;
            // The modality argument is the long value of the ModalityType that the string converts
            // to; the search is by patient index, modality and body part.
            Assert.True(DataConnector.Handle.SearchInstanceByModality(index, (long)RayDataConvert.ConvertToModalityType("IO"), "JAW", out byModality));
            Assert.Equal(new[] { instances[0], instances[2] }, byModality.Select(i => i.InstanceID));

            // A deleted study drops out of the tree; one added later is loaded alone by its index.
            Assert.True(DataConnector.Handle.EditStudyForDelete(studies[1], true));
            Study added = new Study();
            added.PatientIndex = index;
            long addedIndex = -1;
            Assert.True(DataConnector.Handle.AddStudy(added, ref addedIndex));
            // Given a study index, only that study is read and added to the tree already in
            // memory, which still holds both earlier studies, making three.
            Assert.True(AdaptorDataFactory.SearchPatientInformation(ref patient, addedIndex));
            Assert.Equal(3, patient.Count);
            // A full reload with -1 rebuilds the list without the deleted study; the indexes are
            // sorted here so the check does not depend on study order.
            Assert.True(AdaptorDataFactory.SearchPatientInformation(ref patient, -1));
            Assert.Equal(new[] { studies[0], addedIndex }, patient.Select(s => s.StudyIndex).OrderBy(s => s));
        }

        [Fact]
        public void VolumeAddedFoundEditedAndFilesCopied()
        {
            // The first use made the local volume the settings screen looks for.
            VolumeInformation find = new VolumeInformation();
            // State 1 and port -1 are the values SetActiveVolume writes, so this search matches
            // active local volumes.
            find.VolumeState = 1;
            find.Port = -1;
            VolumeInformation[] volumes = null;
            Assert.True(DataConnector.Handle.SearchVolume(find, ref volumes));
            Assert.Single(volumes);

            string path = Path.Combine(_folder, "NewVolume");
            long id = SetActiveVolume(path);
            // The new ID is larger than the old volume's, and the search for state 1 now finds
            // only the new path, so DeactivateVolume moved the old volume out of the active state.
            Assert.True(id > volumes[0].VolumeID);
            Assert.True(DataConnector.Handle.SearchVolume(find, ref volumes));
            Assert.Equal(path, volumes.Single().LocalPath);

            VolumeInformation byPath = AdaptorDataFactory.CreateVolumeInformation();
            // Searching with the path in upper case still finds the volume, so the path comparison
            // ignores case.
            byPath.LocalPath = path.ToUpperInvariant();
            Assert.True(DataConnector.Handle.SearchVolume(byPath, ref volumes));
            Assert.Equal(id, volumes.Single().VolumeID);
            VolumeInformation change = AdaptorDataFactory.CreateVolumeInformation();
            change.VolumeName = "Renamed";
            // The change object carries only a name, and the checks after the edit show the local
            // path is left as it was.
            Assert.True(DataConnector.Handle.EditVolume(volumes[0], change));
            Assert.True(DataConnector.Handle.SearchVolume(byPath, ref volumes));
            Assert.Equal("Renamed", volumes.Single().VolumeName);
            Assert.Equal(path, volumes.Single().LocalPath);

            // Upload puts the file in the active volume; download copies it out, keeping an existing copy
            // unless told to overwrite.
            string local = Path.Combine(_folder, "logo.png");
            File.WriteAllText(local, "first");
            // The file goes under the active volume at the given relative path, and the call
            // returns that full location.
            string stored = AdaptorDataFactory.UploadFileToStorage(local, Path.Combine("Institution", "logo.png"));
            Assert.Equal(Path.Combine(path, "Institution", "logo.png"), stored);
            Assert.Equal("first", File.ReadAllText(stored));

            string copy = Path.Combine(_folder, "Temp", "Logo", "Logo");
            // The Temp and Logo folders do not exist yet, so the download must create them.
            Assert.True(AdaptorDataFactory.DownloadFile(true, stored, copy, true));
            File.WriteAllText(stored, "second");
            // With overwrite set to false the existing copy stays even though the stored file has
            // changed; with true it is replaced.
            Assert.True(AdaptorDataFactory.DownloadFile(true, stored, copy, false));
            Assert.Equal("first", File.ReadAllText(copy));
            Assert.True(AdaptorDataFactory.DownloadFile(true, stored, copy, true));
            Assert.Equal("second", File.ReadAllText(copy));
            // A missing source makes the call return false instead of throwing.
            Assert.False(AdaptorDataFactory.DownloadFile(true, Path.Combine(path, "missing"), Path.Combine(_folder, "x"), true));

            // A patient picture goes to the volume and comes back through the connector.
            PatientInformation patient = Info("PIC1", "Picture^Patient");
            long index = -1;
            // The picture bytes are stored with the patient. SearchPatientImage returns the stored
            // picture path, and the connector's DownloadFile reads the same three bytes back from
            // it.
            Assert.True(DataConnector.Handle.AddPatient(patient, new byte[] { 1, 2, 3 }, ref index));
            PatientInformation[] images;
            Assert.True(DataConnector.Handle.SearchPatientImage(new[] { index }, out images));
            byte[] data;
            Assert.True(DataConnector.Handle.DownloadFile(images.Single().PatientImagePath, out data));
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
        }

        [Fact]
        public void TemporaryWorklistEntryAddedRejectedAndDeleted()
        {
            // The patient index given here, 7, is what the search below reports as PatientIndex,
            // and StudyIndex 70 is the key the later searches use.
            MWLInformation mwl = AdaptorDataFactory.CreateMWLInformation(-1, 7, "RequestPhysician", "RequestProcedureID", "ScheduledProcedureID");
            mwl.ModalityCode = ModalityType.RIO;
            mwl.ScheduledProcedureStartDate = DateTime.Now;
            mwl.StudyIndex = 70;
            long mwlIndex;
            Assert.True(DataConnector.Handle.AddTempMWL(mwl, out mwlIndex));
            Assert.True(mwlIndex > 0);

            MWLInformation search = AdaptorDataFactory.CreateMWLInformation();
            search.StudyIndex = 70;
            MWLInformation[] sets = null;
            Assert.True(DataConnector.Handle.SearchMWL(search, ref sets));
            Assert.Equal(ModalityType.RIO, sets.Single().ModalityCode);
            Assert.Equal(7, sets[0].PatientIndex);

            bool isReceipt = false;
            // The reject flag comes back through the ref argument and is false for the new entry.
            Assert.True(DataConnector.Handle.SearchMWLRejectInfo(70, ref isReceipt));
            Assert.False(isReceipt);
            MWLInformation block = AdaptorDataFactory.CreateMWLInformation();
            block.IsReject = true;
            search.StudyIndex = -1;
            // The edit selects the entry by the ID returned from AddTempMWL. The change sets only
            // IsReject, which the next reject search reports as true.
            search.MWLID = mwlIndex;
            Assert.True(DataConnector.Handle.EditMWL(search, block));
            Assert.True(DataConnector.Handle.SearchMWLRejectInfo(70, ref isReceipt));
            Assert.True(isReceipt);

            // Deleting by ID works once. Afterwards the search succeeds with no rows, and a second
            // delete returns false.
            Assert.True(DataConnector.Handle.DeleteTempMWL(mwlIndex));
            Assert.True(DataConnector.Handle.SearchMWL(search, ref sets));
            Assert.Empty(sets);
            Assert.False(DataConnector.Handle.DeleteTempMWL(mwlIndex));
        }

        [Fact]
        public void RestoreBringsBackTheDataOfTheBackup()
        {
            AddPatient("BACKUP1", "Before^Backup", DateTime.MinValue, -1);
            // A manual backup writes a file into the manual backup folder; Single takes its path
            // and requires that the folder hold just this one file.
            Assert.True(RaySQLiteDbBackupManager.Handle.ManualDBBackup());
            string backup = Directory.GetFiles(RaySQLiteDbBackupManager.Handle.MANUAL_BACKUP_FILEPATH).Single();

            AddPatient("AFTER1", "After^Backup", DateTime.MinValue, -1);
            Assert.Single(Search("AFTER1", null, SearchMatchingType.FullMatching));

            // Restoring the backup replaces the database contents: the patient added after the
            // backup is gone and the one added before it is found.
            Assert.True(RaySQLiteDbBackupManager.Handle.DBRestore(backup));
            Assert.Empty(Search("AFTER1", null, SearchMatchingType.FullMatching));
            Assert.Single(Search("BACKUP1", null, SearchMatchingType.FullMatching));

            // The automatic backup is made once a day.
            Assert.True(RaySQLiteDbBackupManager.Handle.AutoDBBackup());
            Assert.True(RaySQLiteDbBackupManager.Handle.AutoDBBackup());
            // Both calls on the same day return true, yet the automatic backup folder holds one
            // file.
            Assert.Single(Directory.GetFiles(RaySQLiteDbBackupManager.Handle.AUTO_BACKUP_FILEPATH));
            // A backup path that does not exist is refused with false.
            Assert.False(RaySQLiteDbBackupManager.Handle.DBRestore(Path.Combine(_folder, "missing.db")));
        }

        [Fact]
        public void ServerVerifyPassesHereAndFailsWithReasonWhereNothingAnswers()
        {
            // On the server type with SQLite, the check passes with no address or credentials, and
            // the database file exists at the configured temporary path.
            Assert.True(ServerConnectionManager.Handle.ServerVerify(true, RIOVIEWTYPE.RIOVIEWSERVER, null, null, null));
            Assert.True(ServerConnectionManager.Handle.IsValid);
            Assert.True(File.Exists(DatabaseConfig.Handle.SQLiteFilePath));

            // From here on the PostgreSQL service is selected; Dispose switches back to SQLite.
            DataConnector.Instance.CreateService(SERVICETYPE.Postgresql);
            ServerConnection server = new ServerConnection();
            // The client check connects with the address, user name and password it is given.
            Assert.True(server.ServerVerify(RIOVIEWTYPE.RIOVIEWCLIENT, "127.0.0.1", "rioview", "rioview"));

            // A server is checked at the address given, the one the configuration screen stores.
            CommonConfig.Handle.SQLServerIP = "nothing.invalid";
            // The stored SQL server address is set to a name that does not resolve, yet the check
            // at the given address still passes.
            Assert.True(server.ServerVerify(RIOVIEWTYPE.RIOVIEWSERVER, "127.0.0.1", null, null));

            // A port that nothing listens on makes the connection fail: the call returns false,
            // IsValid is cleared and an error message is filled in.
            DatabaseConfig.Handle.Port = FreePort();
            Assert.False(ServerConnectionManager.Handle.ServerVerify(true, RIOVIEWTYPE.RIOVIEWCLIENT, "127.0.0.1", "rioview", "rioview"));
            Assert.False(ServerConnectionManager.Handle.IsValid);
            Assert.NotEmpty(ServerConnectionManager.Handle.ErrorMessage);
        }

        #region Helpers

        /// <summary>
        /// Starts from the factory's object, so every field except ID and name keeps the factory's
        /// value.
        /// </summary>
        private static PatientInformation Info(string id, string name)
        {
            PatientInformation info = AdaptorDataFactory.CreatePatientInformation();
            info.PatientID = id;
            info.PatientName = name;
            return info;
        }

        private static long AddPatient(string id, string name, DateTime birth, int sex)
        {
            PatientInformation info = Info(id, name);
            info.PatientBirth = birth;
            info.PatientSex = sex;
            long index = -1;
            // No picture is passed; the call must succeed and sets index to the new patient's
            // index.
            Assert.True(DataConnector.Handle.AddPatient(info, null, ref index));
            return index;
        }

        private static PatientInformation[] Search(string id, string name, SearchMatchingType matching)
        {
            PatientInformation[] result;
            // The search must succeed, and the caller gets the result array even when it is empty.
            Assert.True(DataConnector.Handle.SearchPatientByPatientInfo(Info(id, name), matching, out result));
            return result;
        }

        private static string[] Ids(PatientInformation[] patients)
        {
            // The IDs are sorted so the comparisons do not depend on the order in which the
            // database returns rows.
            return patients.Select(p => p.PatientID).OrderBy(p => p).ToArray();
        }

        // Deactivates every volume and adds an active local one at the path, as the settings screen does.
        private static long SetActiveVolume(string path)
        {
            // Deactivation comes first, so only the volume added here is active for uploads and
            // image paths.
            Assert.True(DataConnector.Handle.DeactivateVolume());
            VolumeInformation volume = AdaptorDataFactory.CreateVolumeInformation();
            volume.LocalPath = path;
            volume.Port = -1;
            volume.VolumeState = 1;
            long id = -1;
            Assert.True(DataConnector.Handle.AddVolume(volume, ref id));
            return id;
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port. The listener is stopped
            // at once, so nothing is listening when the test later connects to that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        #endregion
    }
}
