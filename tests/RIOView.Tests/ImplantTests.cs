/*
 * Tests how ImplantSelectingViewModel reads an implant CSV, either its default data or a temporary
 * file set through ImplantDataPath, into catalogue items grouped by manufacturer and a separate
 * list of CUSTOM items. Lines with an unparsable number are skipped, and a file that cannot be
 * read empties every list and the selection. The selection tests show that catalogue and custom
 * choices exclude each other through IsCheckedEtc, and ImplantSelectionChanged reports each change
 * of the placed implant as a (before, after) pair. Nothing is filled until ImplantDataSearch is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ray.Aproject.ImageViewModule.Objects;
using Ray.Aproject.ImageViewModule.ViewModels;
using Xunit;

namespace RIOView.Tests
{
    public class ImplantTests
    {
        [Fact]
        public void ShippedImplantDataIsReadIntoManufacturersAndTheirModels()
        {
            // ImplantDataPath is left at its default, and the asserts require that data to be
            // non-empty.
            ImplantSelectingViewModel viewModel = new ImplantSelectingViewModel();
            int loaded = 0;
            viewModel.ManufactureLoadedEvent += () => loaded++;

            viewModel.ImplantDataSearch();

            // The loaded event fires once per search.
            Assert.Equal(1, loaded);
            Assert.NotEmpty(viewModel.Manufactures);
            Assert.NotEmpty(viewModel.CustomImplantItems);

            // The shown list holds the first manufacturer's models.
            Assert.Equal(viewModel.Manufactures[0], viewModel.SelectedManufacture);
            // The manufacturer's list is ImplantItems filtered by name, in the same order.
            Assert.Equal(viewModel.ImplantItems.Where(i => i.ManufacturerName == viewModel.Manufactures[0]),
                         viewModel.ManufactureImplantItems);
        }

        [Fact]
        public void LinesAreSortedIntoCatalogueAndCustomAndBadLinesSkipped()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Header, two good rows for one maker, one good row for another, a row with a bad
                // length, a CUSTOM row and a blank line.
                File.WriteAllLines(path, new string[]
                {
                    "Manufacturer,TypeName,Length,Diameter",
                    "Maker Y,Slim,10,3.3",
                    "Maker X,Wide,8.5,5",
                    "Maker Y,Slim,not-a-number,3.3",
                    "CUSTOM,Mine,11,4",
                    "Maker Y,Slim,12,3.3",
                    "",
                });
                ImplantSelectingViewModel viewModel = new ImplantSelectingViewModel();
                viewModel.ImplantDataPath = path;

                viewModel.ImplantDataSearch();

                // Manufacturers are distinct and in first-seen order; the maker with two good rows
                // is listed once.
                Assert.Equal(new[] { "Maker Y", "Maker X" }, viewModel.Manufactures);
                // Catalogue items keep file order; the bad row and the CUSTOM row are not among
                // them.
                Assert.Equal(new[] { 10.0, 8.5, 12.0 }, viewModel.ImplantItems.Select(i => i.Length));
                Assert.Equal(3.3, viewModel.ImplantItems[0].Diameter);
                ImplantObject custom = Assert.Single(viewModel.CustomImplantItems);
                Assert.Equal("Mine", custom.TypeName);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnreadableDataFileGivesEmptyLists()
        {
            ImplantSelectingViewModel viewModel = new ImplantSelectingViewModel();
            viewModel.ImplantDataSearch();
            Assert.NotEmpty(viewModel.ImplantItems);
            // A selection is made first so the test can see that a failed read clears it.
            viewModel.SelectedImplant = viewModel.ImplantItems[0];
            int loaded = 0;
            viewModel.ManufactureLoadedEvent += () => loaded++;

            // A folder cannot be read as a file.
            viewModel.ImplantDataPath = Path.GetTempPath();
            // The failed read still raises the loaded event, once, after emptying everything.
            viewModel.ImplantDataSearch();

            Assert.Empty(viewModel.Manufactures);
            Assert.Empty(viewModel.ImplantItems);
            Assert.Empty(viewModel.CustomImplantItems);
            Assert.Empty(viewModel.ManufactureImplantItems);
            Assert.Null(viewModel.SelectedImplant);
            Assert.Equal(1, loaded);
        }

        [Fact]
        public void CatalogueAndCustomChoicesExcludeEachOther()
        {
            ImplantSelectingViewModel viewModel = new ImplantSelectingViewModel();
            viewModel.ImplantDataSearch();
            List<Tuple<ImplantObject, ImplantObject>> changes = new List<Tuple<ImplantObject, ImplantObject>>();
            // Each change records the implant placed before and the one placed after.
            viewModel.ImplantSelectionChanged += (before, now) => changes.Add(Tuple.Create(before, now));

            // Choosing a model of another manufacturer shows that manufacturer's models.
            ImplantObject catalogue = viewModel.ImplantItems.Last();
            viewModel.SelectedImplant = catalogue;
            Assert.Equal(catalogue.ManufacturerName, viewModel.SelectedManufacture);
            Assert.Contains(catalogue, viewModel.ManufactureImplantItems);
            Assert.False(viewModel.IsCheckedEtc);

            // A custom choice checks "Etc" and clears the catalogue choice, so the custom one is placed.
            ImplantObject custom = viewModel.CustomImplantItems[0];
            viewModel.SelectedCustomImplant = custom;
            Assert.True(viewModel.IsCheckedEtc);
            Assert.Null(viewModel.SelectedImplant);

            // Choosing from the catalogue again unchecks "Etc".
            viewModel.SelectedImplant = catalogue;
            Assert.False(viewModel.IsCheckedEtc);
            Assert.Same(custom, viewModel.SelectedCustomImplant);

            // Unchecking "Etc" with no catalogue choice leaves nothing to place.
            viewModel.IsCheckedEtc = true;
            // Checking "Etc" while a catalogue model is chosen places the custom one and clears
            // the catalogue choice; unchecking then leaves nothing placed.
            viewModel.IsCheckedEtc = false;

            // One entry per step above, in order; the first has null because nothing was placed
            // before.
            Assert.Equal(new[]
            {
                Tuple.Create((ImplantObject)null, catalogue),
                Tuple.Create(catalogue, custom),
                Tuple.Create(custom, catalogue),
                Tuple.Create(catalogue, custom),
                Tuple.Create(custom, (ImplantObject)null),
            }, changes);
        }
    }
}
