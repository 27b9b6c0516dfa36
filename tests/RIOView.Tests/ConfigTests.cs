/*
 * Checks the saved settings singletons against files in a fresh temporary folder. CommonConfig
 * sends its values through Save and Load, and its password through separate calls.
 * AdministratorConfig shows what Load and Save do when the file is missing or cannot be read. Each
 * test points the shared ConfigPath at its own folder and puts the old path back in a finally
 * block, so other tests see the settings as they were.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Ray.Aproject.ConfigModule;
using Xunit;

namespace RIOView.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another. This keeps these tests and the
    /// data tests that share this collection name from changing the process-wide config singletons
    /// at the same time.
    /// </summary>
    [Collection("CommonConfig")]
    public class ConfigTests
    {
        /// <summary>
        /// Each call makes a new GUID-named folder, so each test saves into an empty place and its
        /// files never meet those of another run.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rioview-config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void CommonConfigIsSavedAndLoadedBackWithThePasswordKeptApart()
        {
            CommonConfig config = CommonConfig.Handle;
            string oldPath = config.ConfigPath;
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            string folder = NewFolder();
            try
            {
                // Pointing ConfigPath here makes Save, SavePassword, Load and LoadPassword work on
                // files inside the temporary folder; the last assertion reads CommonConfig.xml
                // from it.
                config.ConfigPath = folder;
                config.UserDateString = "dd/MM/yyyy";
                config.ViewerLeftPosition = 12.5;
                config.ImplantColor = Color.Red;
                config.SelectedFavoriteList = new List<FavoriteType> { FavoriteType.Angle, FavoriteType.Text };
                config.PrintInfoList = new List<PrintInformation> { new PrintInformation(), new DicomPrintInformation("PRINTSCP", "127.0.0.1", 105, 12, 3, 3, true) };
                config.SelectedRIOViewPassword = "secret-word";
                config.Save();
                // The password is saved by its own call, separate from Save, and the final
                // assertion shows it does not end up in CommonConfig.xml.
                config.SavePassword();

                // Every value is overwritten before loading, so each assertion below can only pass
                // if the value came back from the files.
                config.UserDateString = "yyyy-MM-dd";
                config.ViewerLeftPosition = 0;
                config.ImplantColor = Color.Blue;
                config.SelectedFavoriteList = new List<FavoriteType>();
                config.PrintInfoList = new List<PrintInformation>();
                config.SelectedRIOViewPassword = string.Empty;

                Assert.True(config.Load());
                config.LoadPassword();

                Assert.Equal("dd/MM/yyyy", config.UserDateString);
                // Load also applies UserDateString to the current thread's culture, so a January
                // date now formats day first with slashes; this is why the culture is saved before
                // the test and restored in finally.
                Assert.Equal("02/01/2020", new DateTime(2020, 1, 2).ToShortDateString());
                Assert.Equal(12.5, config.ViewerLeftPosition);
                Assert.Equal(Color.Red, config.ImplantColor);
                Assert.Equal(new List<FavoriteType> { FavoriteType.Angle, FavoriteType.Text }, config.SelectedFavoriteList);
                Assert.Equal(2, config.PrintInfoList.Count);
                // The list keeps each entry's type: the first comes back as a plain
                // PrintInformation and the second as DicomPrintInformation with its fields.
                Assert.False(config.PrintInfoList[0].IsDicomPrint);
                DicomPrintInformation scp = Assert.IsType<DicomPrintInformation>(config.PrintInfoList[1]);
                Assert.Equal("PRINTSCP", scp.TargetAE);
                Assert.Equal(105, scp.TargetPort);
                Assert.Equal(12, scp.BitStored);
                Assert.Equal("secret-word", config.SelectedRIOViewPassword);
                Assert.DoesNotContain("secret-word", File.ReadAllText(Path.Combine(folder, "CommonConfig.xml")));
            }
            finally
            {
                // The singleton lives for the whole test run, so the path, the password and the
                // culture are restored even when an assertion fails.
                config.ConfigPath = oldPath;
                config.SelectedRIOViewPassword = string.Empty;
                Thread.CurrentThread.CurrentCulture = oldCulture;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MissingOrBrokenFileKeepsTheValuesAndABrokenFileIsOnlyReplacedOnceMarkedLoaded()
        {
            CommonConfig common = CommonConfig.Handle;
            // AdministratorConfig.xml is read from and written to the folder given by
            // CommonConfig.ConfigPath, so moving the common path moves this file too.
            AdministratorConfig config = AdministratorConfig.Handle;
            string oldPath = common.ConfigPath;
            string folder = NewFolder();
            string file = Path.Combine(folder, "AdministratorConfig.xml");
            try
            {
                common.ConfigPath = folder;
                config.MachineModelName = "Model-0";

                // No file exists yet, so Load returns false, IsLoaded stays false and the value
                // set in memory is kept.
                Assert.False(config.Load());
                Assert.False(config.IsLoaded);
                Assert.Equal("Model-0", config.MachineModelName);

                // Missing: saving writes the file, and later saves of the same run replace it.
                config.Save();
                config.MachineModelName = "Model-A";
                config.Save();
                Assert.Contains("Model-A", File.ReadAllText(file));

                // With truncated XML, Load fails again and the in-memory value stays as the last
                // save left it.
                File.WriteAllText(file, "<AdministratorConfig><MachineModelName>Model-B");
                Assert.False(config.Load());
                Assert.Equal("Model-A", config.MachineModelName);

                // Broken: the file is kept until the config is marked loaded.
                config.Save();
                Assert.Equal("<AdministratorConfig><MachineModelName>Model-B", File.ReadAllText(file));

                // Once IsLoaded is true, Save overwrites the broken file, and loading it back
                // replaces the value that was set after the save.
                config.IsLoaded = true;
                config.Save();
                config.MachineModelName = "Model-C";
                Assert.True(config.Load());
                Assert.Equal("Model-A", config.MachineModelName);
            }
            finally
            {
                common.ConfigPath = oldPath;
                Directory.Delete(folder, true);
            }
        }
    }
}
