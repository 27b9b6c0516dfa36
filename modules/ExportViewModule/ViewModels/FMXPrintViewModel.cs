using System;
using System.Collections.Generic;
using System.Windows.Media;

using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ExportViewModule.ViewModels
{
    /// <summary>
    /// The print preview of the FMX view: the images in the FMX layout's slots (rows x columns, as
    /// the FMX view shows them), printed on a Windows printer by FMXPrintView.
    /// </summary>
    public class FMXPrintViewModel : IDisposable
    {
        #region Field
        protected List<ImageSource> _images = new List<ImageSource>();
        protected int _rows = 1;
        protected int _columns = 1;
        #endregion

        #region Constructor
        protected FMXPrintViewModel()
        {
        }

        /// <summary>
        /// instances are the FMX view's images in slot order (null for an empty slot).
        /// </summary>
        public FMXPrintViewModel(List<Instance> instances, FMXViewMode layout, FMXMode mode)
        {
            int count = ImageViewModule.ViewModels.FMXViewModel.FMXViewModel.GetSlotCount(mode);
            // The FMX view puts 10 and more slots in two rows, fewer in one.
            int columns = count >= 10 ? (count + 1) / 2 : count;
            LoadImages(instances, (count + columns - 1) / columns, columns);
        }
        #endregion

        #region Property
        public int Rows
        {
            get { return _rows; }
        }

        public int Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// The page's cells in order, row by row; null leaves a cell empty.
        /// </summary>
        public List<ImageSource> Images
        {
            get { return _images; }
        }
        #endregion

        #region Public Method
        public void Dispose()
        {
            _images.Clear();
        }
        #endregion

        #region Protected Method
        /// <summary>
        /// Renders each image as the viewer shows it (its window, inversion and turns kept in its Tag).
        /// </summary>
        protected void LoadImages(List<Instance> instances, int rows, int columns)
        {
            try
            {
                _rows = Math.Max(1, rows);
                _columns = Math.Max(1, columns);
                _images.Clear();

                for (int i = 0; i < _rows * _columns; i++)
                {
                    Instance instance = instances != null && i < instances.Count ? instances[i] : null;
                    ImageSource source = null;
                    if (instance != null)
                    {
                        using (BaseImageViewModel viewModel = new BaseImageViewModel())
                        {
                            viewModel.TargetInstance = instance;
                            source = viewModel.ImageSource;
                        }
                    }
                    _images.Add(source);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// The print preview of the multi view: its images in the chosen multi layout.
    /// </summary>
    public class MultiPrintViewModel : FMXPrintViewModel
    {
        #region Constructor
        public MultiPrintViewModel(List<Instance> instances, ViewToolbarViewModel.SelectedMultiLayout? layout)
        {
            int rows = 1;
            int columns = 1;

            // The same grid as the multi view shows for the layout.
            switch (ViewToolbarViewModel.ToLayoutType(layout.HasValue ? layout.Value : ViewToolbarViewModel.SelectedMultiLayout.Layout1x1))
            {
                case LayoutType.Layout1x2: columns = 2; break;
                case LayoutType.Layout2x2: rows = 2; break;
                case LayoutType.Layout1x3: columns = 3; break;
                case LayoutType.Layout3x3: rows = 3; break;
                case LayoutType.Layout4x4: rows = 2; columns = 2; break;
            }

            LoadImages(instances, rows, columns);
        }
        #endregion
    }
}
