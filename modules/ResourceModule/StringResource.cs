/*
 * Reads key-and-text lines from the file that ExcelReader names into a dictionary held by the one
 * shared instance, and answers lookups from it. Until Load succeeds, FindResource answers every
 * key with the key itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ResourceModule
{
    /// <summary>
    /// The program's texts in the chosen language, loaded from the file that
    /// ExcelReader.ExportTextfile writes. A key without a text is answered by the key itself.
    /// </summary>
    public class StringResource
    {
        #region Fields

        private static readonly StringResource _handle = new StringResource();

        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        #endregion

        #region Handle

        public static StringResource Handle
        {
            get { return _handle; }
        }

        #endregion

        #region Constructor

        protected StringResource()
        {
        }

        #endregion

        #region Methods

        public bool Load()
        {
            try
            {
                // The texts are filled in a separate dictionary and swapped in only at the end, so
                // a failed read keeps the texts loaded before.
                Dictionary<string, string> texts = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(ExcelReader.Handle.TextFilePath, Encoding.UTF8))
                {
                    int tab = line.IndexOf('\t');
                    // Lines without a tab, or starting with one, are skipped. Only the first tab
                    // splits a line, so "A", tab, "B", tab, "C" maps A to "B", tab, "C". A
                    // repeated key keeps the text of its last line.
                    if (tab > 0)
                    {
                        texts[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                }
                _texts = texts;
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return false;
            }
        }

        public string FindResource(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }

            string text;
            if (_texts.TryGetValue(key, out text))
            {
                return text;
            }
            // A missing key comes back as itself, so an untranslated text still shows something
            // readable.
            return key;
        }

        #endregion
    }
}
