/*
 * Holds one entry of the thumbnail panel, either a series or one image of it, and turns that
 * image's DICOM pixels into a small frozen grayscale or RGB bitmap. LoadThumbnail fetches the file
 * when it is not on disk, decodes and downsamples the samples through ImageProcessor, applies the
 * file's window or a full-range one, and announces Thumbnail. Title and IsSelected feed the
 * panel's bindings, and Dispose clears only the bitmap.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ImageViewModule.Imaging;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule;

namespace Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel
{
    /// <summary>
    /// One thumbnail: a series (TargetInstance null, its first image shown) or one image of it.
    /// </summary>
    public class DicomThumbnailItemViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Fields
        protected Series _targetSeries;
        protected Instance _targetInstance;
        // A frozen BitmapSource, held as object so the panel's rules run without WPF.
        protected object _thumbnail;
        protected bool _isSelected;
        #endregion

        public DicomThumbnailItemViewModel(Series series, Instance instance)
        {
            _targetSeries = series;
            _targetInstance = instance;
        }

        #region Properties
        public Series TargetSeries
        {
            get { return _targetSeries; }
        }

        public Instance TargetInstance
        {
            get { return _targetInstance; }
        }

        public object Thumbnail
        {
            get { return _thumbnail; }
        }

        /// <summary>
        /// Date and modality (and the image count of a series).
        /// </summary>
        public string Title
        {
            get
            {
                if (_targetSeries == null)
                {
                    return string.Empty;
                }
                // A series whose own date is MinValue shows its study's date, provided it has a
                // parent study.
                DateTime date = _targetSeries.Parent != null && _targetSeries.SeriesDate == DateTime.MinValue ? _targetSeries.Parent.StudyDate : _targetSeries.SeriesDate;
                // A series thumbnail ends with its image count in brackets and an image thumbnail
                // with # and its number, e.g. a 12-image series gives "<date> <modality> (12)".
                return string.Format(CultureInfo.CurrentCulture, "{0:d} {1}{2}", date, _targetSeries.Modality,
                    _targetInstance == null ? " (" + _targetSeries.Count + ")" : " #" + _targetInstance.InstanceNumber);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        #endregion

        /// <summary>
        /// Reads the shown image (downloading it first when needed) into a small picture in its
        /// own window.
        /// </summary>
        public void LoadThumbnail()
        {
            try
            {
                // A series thumbnail shows its first image; an empty series gives no picture.
                Instance instance = _targetInstance ?? (_targetSeries != null && _targetSeries.Count > 0 ? _targetSeries[0] : null);
                if (instance == null)
                {
                    return;
                }
                // The file is downloaded when there is no local path or the file is missing; the
                // instance's lock object keeps the download from running alongside other code
                // holding the same lock.
                if (string.IsNullOrEmpty(instance.ImagePath) || !File.Exists(instance.ImagePath))
                {
                    lock (instance.LockObject)
                    {
                        AdaptorDataFactory.DownloadFile(!AdministratorConfig.Handle.IsUpload, instance.ImageServerFullPath, instance.ImagePath, false);
                    }
                }
                RayDicomFile file = RayDicomFile.CreateHandle();
                // A file that fails to load or has no pixel data leaves the thumbnail empty.
                if (!file.Load(instance.ImagePath) || file.PixelData == null)
                {
                    return;
                }
                // Three or more samples per pixel are treated as RGB; anything else becomes one
                // gray channel.
                int channels = file.SamplesPerPixel >= 3 ? 3 : 1;
                int offset;
                // The offset that DecodeSamples reports is added to the window center below, so
                // the center lines up with the decoded sample values.
                ushort[] samples = ImageProcessor.DecodeSamples(file.PixelData, file.BitsAllocated, file.PixelRepresentation == 1, file.Columns * file.Rows * channels, out offset);
                int width;
                int height;
                // Downsample is given 96 and reports the resulting width and height, which size
                // the bitmap.
                ushort[] small = ImageProcessor.Downsample(samples, file.Columns, file.Rows, channels, 96, out width, out height);
                double center = file.WindowCenter + offset;
                double windowWidth = file.WindowWidth;
                // A window width of zero or less gives no usable window, so the full range of the
                // small image is taken instead.
                if (windowWidth <= 0)
                {
                    ImageProcessor.GetFullWindow(small, out center, out windowWidth);
                }
                // MONOCHROME1 is passed as the inversion flag, because in that interpretation low
                // values display bright.
                byte[] bytes = ImageProcessor.ApplyWindow(small, center, windowWidth, file.PhotometricInterpretation == "MONOCHROME1");
                // The stride is width × channels bytes: one byte per channel at 96 dpi.
                BitmapSource source = BitmapSource.Create(width, height, 96, 96, channels == 3 ? PixelFormats.Rgb24 : PixelFormats.Gray8, null, bytes, width * channels);
                // Freezing lets the bitmap be used on a thread other than the one that created it.
                source.Freeze();
                _thumbnail = source;
                NotifyPropertyChanged("Thumbnail");
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #region INotifyPropertyChanged, IDisposable
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Drops the picture; the series and image stay readable.
        /// </summary>
        public void Dispose()
        {
            _thumbnail = null;
        }
        #endregion
    }
}
