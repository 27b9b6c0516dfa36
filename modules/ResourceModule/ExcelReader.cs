using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ResourceModule
{
    /// <summary>
    /// Reads the language table (Language\LanguageTable.csv beside the program: a Key column and
    /// one column per language, as Excel saves it) and exports one language's texts to the text
    /// file that StringResource loads.
    /// </summary>
    public class ExcelReader
    {
        #region Fields

        private static readonly ExcelReader _handle = new ExcelReader();

        #endregion

        #region Handle

        public static ExcelReader Handle
        {
            get { return _handle; }
        }

        #endregion

        #region Properties

        public string LanguageTablePath { get; set; }

        /// <summary>
        /// The exported texts: one "key TAB text" line per key.
        /// </summary>
        public string TextFilePath { get; set; }

        #endregion

        #region Constructor

        protected ExcelReader()
        {
            LanguageTablePath = Path.Combine(CommonConfig.Handle.AppPath, "Language", "LanguageTable.csv");
            TextFilePath = Path.Combine(CommonConfig.Handle.AppPath, "Language", "StringResource.txt");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the texts of the given language. A language the table lacks takes the first
        /// language column; an empty text takes that column's text too.
        /// </summary>
        public bool ExportTextfile(string language)
        {
            try
            {
                List<List<string>> rows = ReadCsv(File.ReadAllText(LanguageTablePath, Encoding.UTF8));
                if (rows.Count == 0 || rows[0].Count < 2)
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.ERROR, string.Format("Language table is empty - {0}", LanguageTablePath));
                    return false;
                }

                int column = rows[0].FindIndex(c => string.Equals(c.Trim(), language, StringComparison.OrdinalIgnoreCase));
                if (column < 1)
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Language {0} is not in the language table; {1} is used.", language, rows[0][1]));
                    column = 1;
                }

                StringBuilder text = new StringBuilder();
                for (int index = 1; index < rows.Count; index++)
                {
                    List<string> row = rows[index];
                    if (row.Count < 2 || string.IsNullOrWhiteSpace(row[0]))
                    {
                        continue;
                    }
                    string value = (column < row.Count && row[column].Length > 0) ? row[column] : row[1];
                    text.Append(row[0].Trim()).Append('\t').Append(value.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ")).Append("\r\n");
                }

                Directory.CreateDirectory(Path.GetDirectoryName(TextFilePath));
                File.WriteAllText(TextFilePath, text.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Splits CSV text into rows of fields: commas separate, double quotes enclose fields that
        /// hold commas, quotes or line breaks, and "" inside quotes is one quote.
        /// </summary>
        private static List<List<string>> ReadCsv(string content)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;

            for (int index = 0; index < content.Length; index++)
            {
                char c = content[index];
                if (quoted)
                {
                    if (c == '"' && index + 1 < content.Length && content[index + 1] == '"')
                    {
                        field.Append('"');
                        index++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && index + 1 < content.Length && content[index + 1] == '\n')
                    {
                        index++;
                    }
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
            }

            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }

        #endregion
    }
}
