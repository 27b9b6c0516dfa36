using System;
using System.Globalization;
using Ray.Aproject.DataStructureModule;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.DicomAdaptorModule.Data
{
    /// <summary>
    /// Conversions between DICOM text values and the program's types.
    /// </summary>
    public static class RayDataConvert
    {
        #region Methods

        /// <summary>
        /// The modality type of a DICOM modality code ("IO", "PX", ...); Unknown when none fits.
        /// </summary>
        public static ModalityType ConvertToModalityType(string modality)
        {
            ModalityType result = ModalityType.Unknown;

            try
            {
                if (!string.IsNullOrWhiteSpace(modality) && Enum.TryParse(modality.Trim(), true, out result) && Enum.IsDefined(typeof(ModalityType), result))
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }

            return ModalityType.Unknown;
        }

        /// <summary>
        /// A DICOM date (DA, yyyyMMdd) and optional time (TM, HHmmss[.ffffff]) as a DateTime; DateTime.MinValue when
        /// the date is missing or not valid.
        /// </summary>
        public static DateTime ConvertToDateTime(string date, string time = null)
        {
            try
            {
                DateTime result;
                if (string.IsNullOrWhiteSpace(date) || !DateTime.TryParseExact(date.Trim().Replace(".", string.Empty), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return DateTime.MinValue;
                }

                string t = (time ?? string.Empty).Trim().Replace(":", string.Empty);
                int dot = t.IndexOf('.');
                if (dot >= 0)
                {
                    t = t.Substring(0, dot);
                }
                t = t.PadRight(6, '0');

                int hh, mm, ss;
                if (t.Length >= 6 && int.TryParse(t.Substring(0, 2), out hh) && int.TryParse(t.Substring(2, 2), out mm) && int.TryParse(t.Substring(4, 2), out ss)
                    && hh < 24 && mm < 60 && ss < 60)
                {
                    result = result.Add(new TimeSpan(hh, mm, ss));
                }
                return result;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return DateTime.MinValue;
            }
        }

        #endregion
    }
}
