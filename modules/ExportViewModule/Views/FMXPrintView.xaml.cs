/*
 * Prints the preview model's images as one page. After the Windows print dialog is confirmed, a
 * white UniformGrid with the model's rows and columns gets one uniformly stretched image per
 * entry. The grid is then printed and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Ray.Aproject.ExportViewModule.ViewModels;
using Ray.Aproject.LogModule;
using Ray.Aproject.UtilityModule;

namespace Ray.Aproject.ExportViewModule.Views
{
    /// <summary>
    /// The print preview of the FMX or multi view (FMXPrintViewModel or MultiPrintViewModel); Print
    /// sends the page to a Windows printer chosen in the print dialog.
    /// </summary>
    public partial class FMXPrintView : WindowBase
    {
        public FMXPrintView()
        {
            InitializeComponent();
        }

        private void OnPrintClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FMXPrintViewModel model = this.DataContext as FMXPrintViewModel;
                if (model == null)
                {
                    return;
                }

                PrintDialog dialog = new PrintDialog();
                // ShowDialog returns a nullable bool, so both cancel and no result leave the
                // window open without printing.
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                UniformGrid page = new UniformGrid();
                page.Rows = model.Rows;
                page.Columns = model.Columns;
                page.Background = Brushes.White;
                foreach (ImageSource source in model.Images)
                {
                    // A null source still adds an Image, which leaves its cell empty so later
                    // images keep their grid positions.
                    Image image = new Image();
                    image.Source = source;
                    image.Stretch = Stretch.Uniform;
                    image.Margin = new Thickness(4);
                    page.Children.Add(image);
                }

                Size size = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
                // The grid is never shown in a window, so it is measured and arranged to the
                // printable area here; without this it has no size to print.
                page.Measure(size);
                page.Arrange(new Rect(size));
                dialog.PrintVisual(page, this.Title);
                Close();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
