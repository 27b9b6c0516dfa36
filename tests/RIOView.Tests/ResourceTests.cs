/*
 * Checks the language resources. ExcelReader exports one language column of a table to a text
 * file, and StringResource loads that file and looks keys up in it. WithTempFiles points the text
 * file into a temporary folder for the test. However the test ends, it restores the table path,
 * exports and reloads English, and then restores the text path. This leaves the shared singletons
 * on English for later tests.
 */
using System;
using System.IO;
using System.Text;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ResourceModule;
using Xunit;

namespace RIOView.Tests
{
    [Collection("CommonConfig")]
    public class ResourceTests
    {
        private static void WithTempFiles(Action<string> test)
        {
            ExcelReader reader = ExcelReader.Handle;
            string oldTable = reader.LanguageTablePath;
            string oldText = reader.TextFilePath;
            string folder = Path.Combine(Path.GetTempPath(), "rioview-language-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                reader.TextFilePath = Path.Combine(folder, "StringResource.txt");
                test(folder);
            }
            finally
            {
                // Export and Load run before TextFilePath is restored. The English text is
                // therefore written into the temporary folder instead of the program's own file,
                // and loaded from there before the folder is deleted.
                reader.LanguageTablePath = oldTable;
                reader.ExportTextfile("English");
                StringResource.Handle.Load();
                reader.TextFilePath = oldText;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ChosenLanguageIsExportedAndReadBackAndAnUnknownKeyAnswersItself()
        {
            WithTempFiles(folder =>
            {
                Assert.True(File.Exists(ExcelReader.Handle.LanguageTablePath));
                Assert.Contains("Korean", CommonConfig.Handle.LanguageList);

                Assert.True(ExcelReader.Handle.ExportTextfile("Korean"));
                Assert.True(StringResource.Handle.Load());
                Assert.Equal("오류", StringResource.Handle.FindResource("Common_Error"));
                // A key missing from the table comes back as the key itself, not as null or an
                // error.
                Assert.Equal("No_Such_Key", StringResource.Handle.FindResource("No_Such_Key"));

                Assert.True(ExcelReader.Handle.ExportTextfile("English"));
                Assert.True(StringResource.Handle.Load());
                Assert.Equal("Error", StringResource.Handle.FindResource("Common_Error"));
            });
        }

        [Fact]
        public void QuotedFieldsEmptyCellsAndUnknownLanguagesFollowTheTableRules()
        {
            WithTempFiles(folder =>
            {
                string table = Path.Combine(folder, "LanguageTable.csv");
                // A CSV file written as UTF-8 with a byte order mark. A quoted field keeps its
                // comma, a doubled quote inside quotes stands for one quote, and the German cell
                // of the last row is empty.
                File.WriteAllText(table,
                    "Key,English,German\r\n" +
                    "Comma,\"One, two\",\"Eins, zwei\"\r\n" +
                    "Quote,\"Say \"\"hi\"\"\",\"Sag \"\"hallo\"\"\"\r\n" +
                    "Empty,Only English,\r\n", new UTF8Encoding(true));
                ExcelReader.Handle.LanguageTablePath = table;

                Assert.True(ExcelReader.Handle.ExportTextfile("German"));
                StringResource.Handle.Load();
                Assert.Equal("Eins, zwei", StringResource.Handle.FindResource("Comma"));
                Assert.Equal("Sag \"hallo\"", StringResource.Handle.FindResource("Quote"));
                // An empty cell in the chosen language gives the English text of that row.
                Assert.Equal("Only English", StringResource.Handle.FindResource("Empty"));

                // A language with no column still exports successfully, and every key then gives
                // its English text.
                Assert.True(ExcelReader.Handle.ExportTextfile("Klingon"));
                StringResource.Handle.Load();
                Assert.Equal("One, two", StringResource.Handle.FindResource("Comma"));
            });
        }
    }
}
