/*
 * Holds one shared set of patient fields behind the static Handle; the private constructor starts
 * them at empty strings, DateTime.MinValue and -1 as their unset defaults.
 */
using System;

namespace Ray.Aproject.SmartDent
{
    class GarleviaSync
    {
        public static GarleviaSync Handle
        {
            get { return _handle; }
        }

        public String PatientID { get; set; }

        public String PatientName { get; set; }

        public DateTime PatientBirth { get; set; }

        public Int32 PatientSex { get; set; }

        protected static readonly GarleviaSync _handle = new GarleviaSync();

        private GarleviaSync()
        {
            PatientID = string.Empty;
            PatientName = string.Empty;
            PatientBirth = DateTime.MinValue;
            PatientSex = -1;
        }
    }
}
