/*
 * Models a patient as a list of its studies plus change-notifying fields that views bind to. Add
 * makes this patient the parent of each added study. DisplayName formats the stored '^'-separated
 * name from CommonConfig's name settings on every read, so RefreshPatientName is needed when those
 * settings change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.DicomAdaptorModule.Data
{
    /// <summary>
    /// A patient and its studies. The studies are the list items; each study's Parent is this patient.
    /// </summary>
    public class Patient : List<Study>, INotifyPropertyChanged
    {
        #region Fields

        private int _patientIndex = -1;
        private string _patientID = string.Empty;
        private string _patientName = string.Empty;
        private int _patientSex = -1;
        private DateTime _patientBirth = DateTime.MinValue;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        public Patient(int patientIndex, string patientID, string patientName, int? patientSex, DateTime patientBirth)
        {
            _patientIndex = patientIndex;
            _patientID = patientID ?? string.Empty;
            _patientName = patientName ?? string.Empty;
            // A null sex becomes -1, meaning none given; a null ID or name becomes an empty
            // string.
            _patientSex = patientSex ?? -1;
            _patientBirth = patientBirth;
        }

        #endregion

        #region Properties

        public int PatientIndex { get { return _patientIndex; } set { _patientIndex = value; NotifyPropertyChanged("PatientIndex"); } }

        public string PatientID { get { return _patientID; } set { _patientID = value; NotifyPropertyChanged("PatientID"); } }

        /// <summary>
        /// The name as stored (DICOM form, parts separated by '^').
        /// </summary>
        public string PatientName { get { return _patientName; } set { _patientName = value; NotifyPropertyChanged("PatientName"); NotifyPropertyChanged("DisplayName"); } }

        public int PatientSex { get { return _patientSex; } set { _patientSex = value; NotifyPropertyChanged("PatientSex"); } }

        public DateTime PatientBirth { get { return _patientBirth; } set { _patientBirth = value; NotifyPropertyChanged("PatientBirth"); } }

        /// <summary>
        /// The name shown on screen: '^' becomes a space, or with a partial-name setting the parts are ordered by
        /// CommonConfig.PatientNameFormat the way the main window orders them.
        /// </summary>
        public string DisplayName
        {
            get
            {
                try
                {
                    // Null or empty gives an empty string; in full mode "Doe^John^Q" shows as "Doe
                    // John Q".
                    if (string.IsNullOrEmpty(_patientName) || CommonConfig.Handle.IsPatientNameDisplayFull)
                    {
                        return (_patientName ?? string.Empty).Replace('^', ' ');
                    }

                    string[] parts = _patientName.Split('^');
                    if (parts.Length < 2)
                    {
                        // A name without '^' is split on spaces, so "John Smith" gives two parts;
                        // a single word is returned unchanged.
                        parts = _patientName.Split(' ');
                        if (parts.Length < 2)
                        {
                            return _patientName;
                        }
                    }

                    // Parts from the third onward form the middle; with exactly two parts Join
                    // takes none and gives an empty string.
                    string other = string.Join(" ", parts, 2, parts.Length - 2);
                    string first = parts[0];
                    string second = parts[1];

                    // For "Doe^John^Q", GIVENNAME_MIDDLENAME_SURNAME gives "John Q Doe" and
                    // SURNAME_MIDDLENAME_GIVENNAME gives "Doe Q John"; all other formats, FACE
                    // included, give "Doe John Q". With "Doe^John" the empty middle leaves a
                    // double space, which Replace collapses to "John Doe"; the default branch
                    // trims instead.
                    switch (CommonConfig.Handle.PatientNameFormat)
                    {
                        case PATIENTNAMEFORMAT.GIVENNAME_MIDDLENAME_SURNAME:
                            return (second + " " + other + " " + first).Replace("  ", " ");
                        case PATIENTNAMEFORMAT.SURNAME_MIDDLENAME_GIVENNAME:
                            return (first + " " + other + " " + second).Replace("  ", " ");
                        default:
                            return (first + " " + second + " " + other).Trim();
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                    // Any failure shows the raw stored name.
                    return _patientName;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a study and makes this patient its parent.
        /// </summary>
        public new void Add(Study study)
        {
            // Because new hides List.Add, only calls through a Patient reference set Parent;
            // Insert, AddRange or calls through List<Study> do not. A null study is still added.
            if (study != null)
            {
                study.Parent = this;
            }
            base.Add(study);
        }

        /// <summary>
        /// Tells the views to show the name again (after the name display setting changed).
        /// </summary>
        public void RefreshPatientName()
        {
            // DisplayName reads CommonConfig on every get, so both names are raised to make views
            // read it again.
            NotifyPropertyChanged("PatientName");
            NotifyPropertyChanged("DisplayName");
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
