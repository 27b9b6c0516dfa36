/*
 * Shows one DICOM instance in one view. LoadImage reads the file through RayDicomFile, downloading
 * it first when there is no local copy, and decodes the samples into _raw. Process replays the
 * operation list over _raw to produce _pixels, and Render windows those into an 8-bit BitmapSource
 * that scale and pan place in the view. The window, invert, colour map, operations, spacing and
 * overlays are written as XML into the instance's Tag whenever something changed, and read back
 * when the image loads. Changed instances collect in a static set shared by every view until
 * SaveSeries stores them. Mouse input from the view goes to the current MouseActionBase, which
 * calls back into the zoom, window and overlay methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.DicomAdaptorModule;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ImageViewModule.Imaging;
using Ray.Aproject.ImageViewModule.Objects;
using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
using Ray.Aproject.ImageViewModule.ViewModels.Overlay;
using Ray.Aproject.LogModule;
using Ray.Aproject.WebServiceAdaptorModule;

namespace Ray.Aproject.ImageViewModule.ViewModels
{
    /// <summary>
    /// One image view: the instance it shows (read with RayDicomFile), its window, operations
    /// (turns, flips, filters), invert, colour map, zoom and pan, and the overlays drawn over it.
    /// The view's state is kept in the instance's Tag and stored by SaveSeries.
    /// </summary>
    public class BaseImageViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Events
        public event SelectedViewEventHandler ViewSelected;
        public event SelectedOverlayEventHandler OverlaySelected;
        public event FullScreenCallHandler FullScreenCall;
        public event CalibraionCompleteEventHandler CalibrationApplied;
        /// <summary>
        /// Raised by RefreshOverlays after any change to the overlays, the zoom or the image, so
        /// the view can redraw its overlay layer.
        /// </summary>
        public event EventHandler OverlaysChanged;
        #endregion

        #region Fields
        protected Series _targetSeries;
        protected Instance _targetInstance;
        /// <summary>
        /// -1 means no image is shown: no series, an empty series, or an instance not found in the
        /// series.
        /// </summary>
        protected int _instanceIndex = -1;
        protected MouseActionBase _mouseAction;
        protected bool _useFMXControlStyle = true;
        protected bool _isSelected;
        protected int _windowIndex;
        protected bool _isWindowIndexVisibility;
        protected bool _isCalibrationMode;
        /// <summary>
        /// The default real length, in mm, used for a calibration line until the user sets another.
        /// </summary>
        protected double _calibrationLength = 10;

        // The samples as read (_raw) and after the operations (_pixels).
        protected ushort[] _raw;
        /// <summary>
        /// The size as read from the file. _width and _height below follow the operations, so a
        /// rotation swaps them while these stay fixed.
        /// </summary>
        protected int _rawWidth;
        protected int _rawHeight;
        protected ushort[] _pixels;
        protected int _width;
        protected int _height;
        /// <summary>
        /// Only 1 (grey) or 3 (RGB) are used; LoadImage maps three or more samples per pixel to 3.
        /// </summary>
        protected int _channels = 1;
        protected int _maxValue = 255;
        /// <summary>
        /// The amount DecodeSamples adds to signed samples. _windowCenter is kept in that shifted
        /// range; the Tag and InformationText subtract it again so they show values in the file's
        /// own range.
        /// </summary>
        protected int _pixelOffset;
        protected double _windowCenter;
        protected double _windowWidth;
        protected double _defaultCenter;
        protected double _defaultWidth;
        protected bool _isInvert;
        protected bool _defaultInvert;
        protected bool _isColorMapping;
        /// <summary>
        /// Replayed in order over _raw by Process. Only Rotate, the flips, Median and Sharpen are
        /// added, through AddOperation.
        /// </summary>
        protected List<ImageOperation> _operations = new List<ImageOperation>();
        protected BitmapSource _imageSource;

        protected double _scale = 1;
        /// <summary>
        /// The shift in view pixels away from the centred position; both are 0 after any fit.
        /// </summary>
        protected double _panX;
        protected double _panY;
        protected double _viewWidth;
        protected double _viewHeight;
        /// <summary>
        /// Holds scale, panX and panY from before Magnify, and is null when no magnify is in
        /// progress.
        /// </summary>
        protected double[] _magnifyBackup;

        protected List<OverlayBase> _overlays = new List<OverlayBase>();
        protected OverlayBase _selectedOverlay;
        protected double _pixelSpacing;
        protected Brush _objectBrush = Brushes.Yellow;
        protected double _objectThickness = 2;
        protected ImplantObject _selectedImplant;
        /// <summary>
        /// Set by every edit of window, processing or overlays. It is cleared only when
        /// UpdateInstanceTag writes the Tag, and by LoadImage.
        /// </summary>
        protected bool _isChanged;
        // Shared by every view: an image changed in the full-screen window is stored by the
        // multi or FMX view's save.
        protected static HashSet<Instance> _changedInstances = new HashSet<Instance>();
        /// <summary>
        /// Cached across all views after the first successful read, until ResetColorPalette clears
        /// it.
        /// </summary>
        private static BitmapPalette _colorPalette;
        #endregion

        #region Properties
        /// <summary>
        /// The shown series; it shows its remembered image, else its first.
        /// </summary>
        public Series TargetSeries
        {
            get { return _targetSeries; }
            set
            {
                // Setting the same series again keeps a valid current index; a different series
                // starts at 0. For example, in a 5-image series showing index 3, setting it again
                // stays at 3, while another series shows its first image. An empty or null series
                // gives -1 and no image.
                int index = value != null && value == _targetSeries && _instanceIndex >= 0 && _instanceIndex < value.Count ? _instanceIndex : 0;
                _targetSeries = value;
                _instanceIndex = value != null && value.Count > 0 ? index : -1;
                SetInstance(_instanceIndex >= 0 ? value[index] : null);
            }
        }

        /// <summary>
        /// The shown image; its series becomes the target series.
        /// </summary>
        public Instance TargetInstance
        {
            get { return _targetInstance; }
            set
            {
                if (value != null && value.Parent != null)
                {
                    // The series is replaced only when the instance has a Parent. Otherwise the
                    // index is looked up in the series already held.
                    _targetSeries = value.Parent;
                }
                _instanceIndex = value != null && _targetSeries != null ? _targetSeries.IndexOf(value) : -1;
                SetInstance(value);
            }
        }

        public int InstanceIndex
        {
            get { return _instanceIndex; }
            set
            {
                // An index out of range, or any index with no series, is ignored and the current
                // image stays.
                if (_targetSeries != null && value >= 0 && value < _targetSeries.Count)
                {
                    _instanceIndex = value;
                    SetInstance(_targetSeries[value]);
                }
            }
        }

        public string Modality
        {
            get { return _targetSeries != null ? _targetSeries.Modality : string.Empty; }
        }

        public MouseActionBase MouseAction
        {
            get { return _mouseAction; }
            set { _mouseAction = value; NotifyPropertyChanged("MouseAction"); }
        }

        /// <summary>
        /// The small FMX frame (true) or the normal view frame.
        /// </summary>
        public bool UseFMXControlStyle
        {
            get { return _useFMXControlStyle; }
            set { _useFMXControlStyle = value; NotifyPropertyChanged("UseFMXControlStyle"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Only the selected view keeps a selected overlay, so the brush and thickness
                // handed to every view change no overlay of the others.
                if (!value && _selectedOverlay != null)
                {
                    _selectedOverlay.IsSelected = false;
                    _selectedOverlay = null;
                    RefreshOverlays();
                }
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// The view's number, shown while IsWindowIndexVisibility.
        /// </summary>
        public int WindowIndex
        {
            get { return _windowIndex; }
            set { _windowIndex = value; NotifyPropertyChanged("WindowIndex"); }
        }

        public bool IsWindowIndexVisibility
        {
            get { return _isWindowIndexVisibility; }
            set { _isWindowIndexVisibility = value; NotifyPropertyChanged("IsWindowIndexVisibility"); }
        }

        public bool IsCalibrationMode
        {
            get { return _isCalibrationMode; }
            set { _isCalibrationMode = value; NotifyPropertyChanged("IsCalibrationMode"); }
        }

        /// <summary>
        /// The real length (mm) of the calibration line the user draws.
        /// </summary>
        public double CalibrationLength
        {
            get { return _calibrationLength; }
            set { _calibrationLength = value; NotifyPropertyChanged("CalibrationLength"); }
        }

        public BitmapSource ImageSource { get { return _imageSource; } }

        public int ImageWidth { get { return _width; } }

        public int ImageHeight { get { return _height; } }

        public double Scale { get { return _scale; } }

        /// <summary>
        /// Image pixels to view pixels: the zoom, centred in the view, moved by the pan.
        /// </summary>
        public Transform ImageTransform
        {
            get
            {
                // The matrix scales both axes by _scale and then translates by the offset. For
                // example, with a view of 800x600, an image of 400x300 at scale 2 and no pan, the
                // offset is (0,0) and the image fills the view.
                Point offset = GetOffset();
                return new MatrixTransform(_scale, 0, 0, _scale, offset.X, offset.Y);
            }
        }

        /// <summary>
        /// mm per image pixel (from the file or a calibration); 0 when unknown.
        /// </summary>
        public double PixelSpacing { get { return _pixelSpacing; } }

        public IList<OverlayBase> Overlays { get { return _overlays; } }

        public ImplantObject SelectedImplant
        {
            get { return _selectedImplant; }
            set { _selectedImplant = value; }
        }

        /// <summary>
        /// Whether an image changed since it was last stored.
        /// </summary>
        public bool NeedSave
        {
            get { return _isChanged || _changedInstances.Count > 0; }
        }

        /// <summary>
        /// The view's corner text: patient, modality, image number and window.
        /// </summary>
        public string InformationText
        {
            get
            {
                if (_targetInstance == null)
                {
                    return string.Empty;
                }
                // The patient is the parent of the series' parent. The image number is 1-based,
                // and the level subtracts the offset. For example, an internal centre of 33768
                // with offset 32768 shows as L:1000.
                Patient patient = _targetSeries != null && _targetSeries.Parent != null ? _targetSeries.Parent.Parent : null;
                return string.Format(CultureInfo.InvariantCulture, "{0}\n{1} {2}/{3}\nW:{4:0} L:{5:0}", patient != null ? patient.DisplayName : string.Empty,
                    Modality, _instanceIndex + 1, _targetSeries != null ? _targetSeries.Count : 1, _windowWidth, _windowCenter - _pixelOffset);
            }
        }
        #endregion

        #region Loading and storing
        /// <summary>
        /// Keeps the state of the image being left in its Tag, then reads the new one.
        /// </summary>
        protected void SetInstance(Instance instance)
        {
            // The same non-null instance is not reloaded, and only the notifications below run. A
            // null instance always goes through LoadImage, which clears the view.
            if (instance != _targetInstance || instance == null)
            {
                if (_isChanged)
                {
                    // This must run before _targetInstance is reassigned, because
                    // UpdateInstanceTag writes into the current instance; otherwise the edits of
                    // the image being left would be lost.
                    UpdateInstanceTag();
                }
                _targetInstance = instance;
                LoadImage();
            }
            NotifyPropertyChanged("TargetSeries");
            NotifyPropertyChanged("InstanceIndex");
        }

        /// <summary>
        /// Reads the instance's file (downloading it when there is no local copy) and restores
        /// the state kept in its Tag.
        /// </summary>
        protected void LoadImage()
        {
            try
            {
                // Everything belonging to the previous image is reset first, so a failed read or a
                // null instance leaves an empty view rather than a mix of two images.
                _raw = _pixels = null;
                _width = _height = _pixelOffset = 0;
                _imageSource = null;
                _operations.Clear();
                _overlays.Clear();
                _selectedOverlay = null;
                _isInvert = _isColorMapping = _isChanged = false;
                if (_targetInstance == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(_targetInstance.ImagePath) || !File.Exists(_targetInstance.ImagePath))
                {
                    // A missing local file triggers a download. If the file is still unreadable
                    // afterwards, Load fails below and only a warning is logged.
                    Download();
                }
                RayDicomFile file = RayDicomFile.CreateHandle();
                if (!file.Load(_targetInstance.ImagePath) || file.PixelData == null)
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Cannot read image - {0}", _targetInstance.ImagePath));
                    return;
                }
                _rawWidth = file.Columns;
                _rawHeight = file.Rows;
                _channels = file.SamplesPerPixel >= 3 ? 3 : 1;
                // Signed samples (PixelRepresentation 1) come back as ushort together with the
                // offset that was added to them.
                _raw = ImageProcessor.DecodeSamples(file.PixelData, file.BitsAllocated, file.PixelRepresentation == 1, _rawWidth * _rawHeight * _channels, out _pixelOffset);
                int bitsStored = file.BitsStored > 0 ? file.BitsStored : Math.Max(8, file.BitsAllocated);
                // Shifted signed data uses the full 16-bit range. Otherwise the maximum is 2^bits
                // - 1, with bits capped at 16: 12 bits stored gives 4095, and no BitsStored with 8
                // bits allocated gives 255.
                _maxValue = _pixelOffset > 0 ? 65535 : (1 << Math.Min(16, bitsStored)) - 1;
                // The file's window is used when it has a positive width, moved into the shifted
                // range. RGB without a window gets a centre of 128 and a width of 256, which spans
                // 0..255. Grey without a window gets one computed from the samples.
                if (file.WindowWidth > 0)
                {
                    _defaultCenter = file.WindowCenter + _pixelOffset;
                    _defaultWidth = file.WindowWidth;
                }
                else if (_channels == 3)
                {
                    _defaultCenter = 128;
                    _defaultWidth = 256;
                }
                else
                {
                    ImageProcessor.GetFullWindow(_raw, out _defaultCenter, out _defaultWidth);
                }
                _windowCenter = _defaultCenter;
                _windowWidth = _defaultWidth;
                // MONOCHROME1 shows the lowest values white.
                _isInvert = _defaultInvert = file.PhotometricInterpretation == "MONOCHROME1";
                // (0028,0030) Pixel Spacing is tried first, then (0018,1164) Imager Pixel Spacing.
                // If neither can be read, the spacing is 0, meaning unknown.
                _pixelSpacing = ReadSpacing(file.GetTagValue(0x0028, 0x0030));
                if (_pixelSpacing <= 0)
                {
                    _pixelSpacing = ReadSpacing(file.GetTagValue(0x0018, 0x1164));
                }
                // The Tag is read after the file defaults so that its saved state overrides them.
                // Process then replays the restored operations, and FitToView sizes the result,
                // whose dimensions may have been swapped by rotations.
                ReadTag(_targetInstance.Tag);
                Process();
                FitToView();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            finally
            {
                // Runs on every path, including early returns and exceptions, so bindings always
                // see the current state, even when it is empty.
                NotifyImageChanged();
            }
        }

        protected static double ReadSpacing(string text)
        {
            double value;
            // Only the first value of a backslash-separated multi-value is used. For example,
            // "0.1\0.12" gives 0.1, and an empty or unparsable text gives 0.
            return !string.IsNullOrEmpty(text) && double.TryParse(text.Split('\\')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// Copies the instance's file from the image volume to its local path.
        /// </summary>
        protected void Download()
        {
            if (_targetInstance != null && !string.IsNullOrEmpty(_targetInstance.ImageServerFullPath))
            {
                // Holding the instance's own lock means concurrent downloads of the same instance
                // run one after another.
                lock (_targetInstance.LockObject)
                {
                    AdaptorDataFactory.DownloadFile(!AdministratorConfig.Handle.IsUpload, _targetInstance.ImageServerFullPath, _targetInstance.ImagePath, false);
                }
            }
        }

        /// <summary>
        /// Downloads the shown image again and shows it.
        /// </summary>
        public void ImageDownload()
        {
            try
            {
                Download();
                Reload();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Reads the shown image again from its file and Tag.
        /// </summary>
        public void Reload()
        {
            // Pending edits are written to the Tag first, because LoadImage discards the in-memory
            // state and restores only what the Tag holds.
            UpdateInstanceTag();
            LoadImage();
        }

        /// <summary>
        /// Writes the view's state into the instance's Tag:
        /// &lt;Tag&gt;&lt;Windowing&gt;&lt;Width/&gt;&lt;Center/&gt;&lt;/Windowing&gt;&lt;Process/&gt;&lt;Overlays/&gt;&lt;/Tag&gt;.
        /// </summary>
        public void UpdateInstanceTag()
        {
            try
            {
                // Nothing is written for an unchanged image, so its previous Tag, if any, stays as
                // it is.
                if (_targetInstance == null || _raw == null || !_isChanged)
                {
                    return;
                }
                // Whole numbers: the main window reads the window back in the current culture.
                XElement tag = new XElement("Tag",
                    new XElement("Windowing",
                        new XElement("Width", Math.Round(_windowWidth).ToString(CultureInfo.InvariantCulture)),
                        new XElement("Center", Math.Round(_windowCenter - _pixelOffset).ToString(CultureInfo.InvariantCulture))),
                    new XElement("Process",
                        new XAttribute("Invert", _isInvert),
                        new XAttribute("ColorMapping", _isColorMapping),
                        new XAttribute("Operations", string.Join(",", _operations)),
                        new XAttribute("PixelSpacing", _pixelSpacing.ToString(CultureInfo.InvariantCulture))),
                    new XElement("Overlays", _overlays.Select(o => o.ToXml())));
                _targetInstance.Tag = tag.ToString(SaveOptions.DisableFormatting);
                // The set is static, so the SaveSeries of any view can store this instance,
                // including one changed in another window.
                _changedInstances.Add(_targetInstance);
                _isChanged = false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        protected void ReadTag(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                XElement tag = XElement.Parse(text);
                XElement windowing = tag.Element("Windowing");
                double value;
                // The window is restored only when the width parses and is positive, and the
                // centre is read only together with such a width. The offset is added back so the
                // values return to the internal range.
                if (windowing != null && double.TryParse((string)windowing.Element("Width"), NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > 0)
                {
                    _windowWidth = value;
                    if (double.TryParse((string)windowing.Element("Center"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        _windowCenter = value + _pixelOffset;
                    }
                }
                XElement process = tag.Element("Process");
                if (process != null)
                {
                    // A missing Invert attribute keeps the file's default, while a missing
                    // ColorMapping attribute means off.
                    _isInvert = (bool?)process.Attribute("Invert") ?? _isInvert;
                    _isColorMapping = (bool?)process.Attribute("ColorMapping") ?? false;
                    foreach (string name in ((string)process.Attribute("Operations") ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // An unknown name makes Enum.Parse throw. The catch below then skips the
                        // rest of this Tag (spacing and overlays), but keeps the operations added
                        // before it.
                        _operations.Add((ImageOperation)Enum.Parse(typeof(ImageOperation), name));
                    }
                    double spacing = ReadSpacing((string)process.Attribute("PixelSpacing"));
                    // A positive saved spacing, for example one from a calibration, replaces the
                    // one read from the file.
                    _pixelSpacing = spacing > 0 ? spacing : _pixelSpacing;
                }
                if (tag.Element("Overlays") != null)
                {
                    // Overlay elements that FromXml cannot turn into an overlay come back as null
                    // and are dropped.
                    _overlays.AddRange(tag.Element("Overlays").Elements("Overlay").Select(OverlayBase.FromXml).Where(o => o != null));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Stores the Tag of the changed images in the database: all this view changed
        /// (isAll) or only the shown one.
        /// </summary>
        public void SaveSeries(bool isAll)
        {
            try
            {
                // The shown image's pending edits are written to its Tag first, so they take part
                // in this save.
                UpdateInstanceTag();
                // The ToList snapshot is needed because the loop removes items from the set. With
                // isAll, every instance in the shared set is stored, including ones changed by
                // other views.
                foreach (Instance instance in _changedInstances.Where(i => isAll || i == _targetInstance).ToList())
                {
                    if (DataConnector.Handle.EditInstanceTag(instance.InstanceID, instance.Tag))
                    {
                        // Only instances the database accepted leave the set. Failed ones stay, so
                        // NeedSave remains true and a later save tries them again.
                        _changedInstances.Remove(instance);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Processing
        /// <summary>
        /// Runs the operations over the read samples and draws the result.
        /// </summary>
        protected void Process()
        {
            if (_raw == null)
            {
                return;
            }
            // Processing always starts again from the read samples, with the size as read, so each
            // operation is applied once and in order. A rotation updates the size through the ref
            // arguments.
            _pixels = _raw;
            _width = _rawWidth;
            _height = _rawHeight;
            foreach (ImageOperation operation in _operations)
            {
                _pixels = ImageProcessor.Apply(operation, _pixels, ref _width, ref _height, _channels, _maxValue);
            }
            Render();
        }

        /// <summary>
        /// Windows the processed samples into an 8-bit picture: grey, colour mapped or RGB.
        /// </summary>
        protected void Render()
        {
            if (_pixels == null)
            {
                return;
            }
            // The samples become one byte per sample according to the window. Invert is applied at
            // this step, not as an operation.
            byte[] bytes = ImageProcessor.ApplyWindow(_pixels, _windowCenter, _windowWidth, _isInvert);
            // The colour map applies only to grey images; RGB images are always drawn as they are.
            BitmapPalette palette = _isColorMapping && _channels == 1 ? GetColorPalette() : null;
            PixelFormat format = _channels == 3 ? PixelFormats.Rgb24 : (palette != null ? PixelFormats.Indexed8 : PixelFormats.Gray8);
            // The stride is one byte per sample per pixel: a 512-wide grey image gives 512, and a
            // 512-wide RGB image gives 1536.
            _imageSource = BitmapSource.Create(_width, _height, 96, 96, format, palette, bytes, _width * _channels);
            // Freezing makes the bitmap read-only, so WPF can share it across threads.
            _imageSource.Freeze();
            NotifyPropertyChanged("ImageSource");
            NotifyPropertyChanged("InformationText");
        }

        /// <summary>
        /// Makes the colour map be read again (after the settings changed).
        /// </summary>
        public static void ResetColorPalette()
        {
            _colorPalette = null;
        }

        /// <summary>
        /// The table named CommonConfig.ColorMappingName in ColorMappingTable.xml of the config
        /// folder, stretched to 256 colours; null when the file or table is missing.
        /// </summary>
        protected static BitmapPalette GetColorPalette()
        {
            try
            {
                string path = Path.Combine(CommonConfig.Handle.ConfigPath, "ColorMappingTable.xml");
                if (_colorPalette == null && File.Exists(path))
                {
                    // The table is chosen by its Name attribute. When the table is missing, no
                    // colours are read and the cache stays null, so the next call tries again.
                    XElement table = XElement.Load(path).Elements("Table").FirstOrDefault(t => (string)t.Attribute("Name") == CommonConfig.Handle.ColorMappingName);
                    List<Color> colors = table == null ? new List<Color>() : table.Elements().Select(e => (Color)ColorConverter.ConvertFromString(e.Attribute("Value").Value)).ToList();
                    if (colors.Count > 0)
                    {
                        // Each of the 256 entries takes colour i * count / 256. For example, a
                        // table of 64 colours gives each colour to 4 entries, and entry 5 takes
                        // colour 1. A table longer than 256 is sampled.
                        _colorPalette = new BitmapPalette(Enumerable.Range(0, 256).Select(i => colors[i * colors.Count / 256]).ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
            return _colorPalette;
        }

        /// <summary>
        /// Adds a turn or flip (the overlays move with the pixels) or a filter.
        /// </summary>
        protected void AddOperation(ImageOperation operation)
        {
            if (_raw == null)
            {
                return;
            }
            // The size is captured before the operation because MapPoint works against the size
            // the points were placed on. The overlays are moved before the pixels change.
            int width = _width;
            int height = _height;
            MapOverlays((x, y) => { ImageProcessor.MapPoint(operation, ref x, ref y, width, height); return new Point(x, y); });
            _operations.Add(operation);
            // Only the new operation is applied to the current pixels, instead of replaying the
            // whole list; this gives the same result as Process would.
            _pixels = ImageProcessor.Apply(operation, _pixels, ref _width, ref _height, _channels, _maxValue);
            _isChanged = true;
            Render();
            if (operation == ImageOperation.Rotate)
            {
                // A rotation swaps width and height, so the image is fitted to the view again.
                // Flips and filters keep the current zoom.
                FitToView();
            }
            NotifyImageChanged();
        }

        protected void MapOverlays(Func<double, double, Point> map)
        {
            foreach (OverlayBase overlay in _overlays)
            {
                for (int i = 0; i < overlay.Points.Count; i++)
                {
                    // Each point is replaced in place, so every overlay follows the same mapping.
                    overlay.Points[i] = map(overlay.Points[i].X, overlay.Points[i].Y);
                }
            }
        }

        public void Rotate() { AddOperation(ImageOperation.Rotate); }

        public void HorizontalFlip() { AddOperation(ImageOperation.HorizontalFlip); }

        public void VerticalFlip() { AddOperation(ImageOperation.VerticalFlip); }

        public void Median() { AddOperation(ImageOperation.Median); }

        public void Sharpen() { AddOperation(ImageOperation.Sharpen); }

        public void Invert()
        {
            _isInvert = !_isInvert;
            _isChanged = true;
            Render();
        }

        public void ColorMapping()
        {
            // The colour map can be switched on only for grey images; on RGB images it always ends
            // up off.
            _isColorMapping = !_isColorMapping && _channels == 1;
            _isChanged = true;
            Render();
        }

        /// <summary>
        /// Takes back the filters, invert, colour map and window; turns and flips stay.
        /// </summary>
        public void InitializeProcess()
        {
            // Turns and flips are kept, because the overlays were moved with them. Process then
            // rebuilds the pixels from the remaining operations.
            _operations.RemoveAll(o => o == ImageOperation.Median || o == ImageOperation.Sharpen);
            _isInvert = _defaultInvert;
            _isColorMapping = false;
            _windowCenter = _defaultCenter;
            _windowWidth = _defaultWidth;
            // The image counts as changed only when one is loaded, so an empty view never writes a
            // Tag.
            _isChanged = _raw != null;
            Process();
        }

        /// <summary>
        /// Takes back every operation and the zoom; the overlays go back with the pixels.
        /// </summary>
        public void InitializeImage()
        {
            if (_raw == null)
            {
                return;
            }
            // The operations are undone from last to first, each against the size it was applied
            // to. For a Rotate, that size is the current one swapped. For example, a 400x300 image
            // rotated becomes 300x400, and undoing it passes 400x300 to UnmapPoint.
            for (int index = _operations.Count - 1; index >= 0; index--)
            {
                ImageOperation operation = _operations[index];
                int width = operation == ImageOperation.Rotate ? _height : _width;
                int height = operation == ImageOperation.Rotate ? _width : _height;
                MapOverlays((x, y) => { ImageProcessor.UnmapPoint(operation, ref x, ref y, width, height); return new Point(x, y); });
                _width = width;
                _height = height;
            }
            _operations.Clear();
            // With the list now empty, InitializeProcess rebuilds the pixels from _raw and resets
            // the size to the size as read.
            InitializeProcess();
            FitToView();
            NotifyImageChanged();
        }
        #endregion

        #region Zoom, pan and window
        protected Point GetOffset()
        {
            // The image is centred and then shifted by the pan. For example, a view 800 wide with
            // an image 400 wide at scale 1.5 gives (800 - 600) / 2 = 100, plus _panX.
            return new Point((_viewWidth - _width * _scale) / 2 + _panX, (_viewHeight - _height * _scale) / 2 + _panY);
        }

        /// <summary>
        /// The view tells its size; the image is fitted the first time.
        /// </summary>
        public void SetViewSize(double width, double height)
        {
            // The image is fitted only when the first real size arrives. Later resizes keep the
            // zoom and pan, while GetOffset re-centres the image in the new size.
            bool isFirst = _viewWidth <= 0 || _viewHeight <= 0;
            _viewWidth = width;
            _viewHeight = height;
            if (isFirst)
            {
                FitToView();
            }
            NotifyPropertyChanged("ImageTransform");
        }

        /// <summary>
        /// Shows the whole image as large as the view allows, centred.
        /// </summary>
        public void FitToView()
        {
            if (_width > 0 && _height > 0 && _viewWidth > 0 && _viewHeight > 0)
            {
                // The smaller ratio makes the whole image fit. For example, a view of 800x600 with
                // an image of 1000x500 gives min(0.8, 1.2) = 0.8. The pan is reset.
                SetZoom(Math.Min(_viewWidth / _width, _viewHeight / _height), 0, 0);
            }
        }

        /// <summary>
        /// Fits the image's width to the view's.
        /// </summary>
        public void HorizontalFiton()
        {
            if (_width > 0 && _viewWidth > 0)
            {
                SetZoom(_viewWidth / _width, 0, 0);
            }
        }

        /// <summary>
        /// Fits the image's height to the view's.
        /// </summary>
        public void VerticalFiton()
        {
            if (_height > 0 && _viewHeight > 0)
            {
                SetZoom(_viewHeight / _height, 0, 0);
            }
        }

        protected void SetZoom(double scale, double panX, double panY)
        {
            // The scale is clamped to the range 0.02 to 50, whatever the caller asks.
            _scale = Math.Max(0.02, Math.Min(50, scale));
            _panX = panX;
            _panY = panY;
            NotifyPropertyChanged("ImageTransform");
            NotifyPropertyChanged("Scale");
            RefreshOverlays();
        }

        public void Pan(double dx, double dy)
        {
            SetZoom(_scale, _panX + dx, _panY + dy);
        }

        /// <summary>
        /// Zooms by a factor around the view's centre.
        /// </summary>
        public void ZoomBy(double factor)
        {
            Point offset = GetOffset();
            Point center = new Point(_viewWidth / 2, _viewHeight / 2);
            // The image point under the view centre is found by inverting the current transform,
            // and ZoomAt keeps that point under the centre at the new scale.
            ZoomAt(_scale * factor, center, new Point((center.X - offset.X) / _scale, (center.Y - offset.Y) / _scale));
        }

        /// <summary>
        /// Sets the zoom so that the image point lies under the view point.
        /// </summary>
        protected void ZoomAt(double scale, Point view, Point image)
        {
            // The scale is clamped before the pan is computed, so the pan matches the scale
            // actually used. The pan solves offset + image * scale = view.
            scale = Math.Max(0.02, Math.Min(50, scale));
            SetZoom(scale, view.X - image.X * scale - (_viewWidth - _width * scale) / 2, view.Y - image.Y * scale - (_viewHeight - _height * scale) / 2);
        }

        public void Magnify(Point image, Point view)
        {
            // A second Magnify without EndMagnify overwrites this backup with the already
            // magnified state.
            _magnifyBackup = new double[] { _scale, _panX, _panY };
            ZoomAt(_scale * 2, view, image);
        }

        public void EndMagnify()
        {
            if (_magnifyBackup != null)
            {
                SetZoom(_magnifyBackup[0], _magnifyBackup[1], _magnifyBackup[2]);
                _magnifyBackup = null;
            }
        }

        /// <summary>
        /// Dragging right widens the window, dragging down raises its centre.
        /// </summary>
        public void AdjustWindow(double dx, double dy)
        {
            // The step grows with the sample range: 8-bit data (max 255) gives max(1, 0.5) = 1,
            // 12-bit data gives 8, and 16-bit data gives 128 per pixel dragged.
            double step = Math.Max(1, (_maxValue + 1) / 512.0);
            // The width never goes below 1. The centre has no bound.
            _windowWidth = Math.Max(1, _windowWidth + dx * step);
            _windowCenter += dy * step;
            _isChanged = true;
            Render();
        }

        public double ImageToViewDistance(Point a, Point b)
        {
            return MeasureGeometry.Distance(a.X, a.Y, b.X, b.Y) * _scale;
        }
        #endregion

        #region Overlays
        /// <summary>
        /// A new overlay in the chosen brush and thickness (an implant in the configured implant
        /// colour); null for an implant when no implant model is chosen.
        /// </summary>
        public OverlayBase CreateOverlay(OverlayTypes overlayType)
        {
            // An implant needs a chosen model; without one, no overlay is created and AddOverlay
            // ignores the null.
            if (overlayType == OverlayTypes.Implant && _selectedImplant == null)
            {
                return null;
            }
            OverlayBase overlay = overlayType == OverlayTypes.Implant ? new ImplantOverlay(_selectedImplant)
                : overlayType == OverlayTypes.Text ? new TextOverlay(string.Empty) : new OverlayBase(overlayType);
            System.Drawing.Color implantColor = CommonConfig.Handle.ImplantColor;
            // The implant colour from the configuration is converted from a System.Drawing colour
            // to a WPF brush. Other overlays get the current brush object.
            overlay.ObjectBrush = overlayType == OverlayTypes.Implant ? new SolidColorBrush(Color.FromArgb(implantColor.A, implantColor.R, implantColor.G, implantColor.B)) : _objectBrush;
            overlay.ObjectThickness = _objectThickness;
            return overlay;
        }

        public void AddOverlay(OverlayBase overlay)
        {
            // Overlays are accepted only while an image is loaded, because their points are in
            // image pixels.
            if (_raw != null && overlay != null)
            {
                _overlays.Add(overlay);
                _isChanged = true;
                RefreshOverlays();
            }
        }

        public void RemoveOverlay(OverlayBase overlay)
        {
            RemoveOverlays(o => o == overlay);
        }

        /// <summary>
        /// A drawn overlay is complete: a calibration line sets the pixel spacing from
        /// CalibrationLength, the others become the selection.
        /// </summary>
        public void OverlayFinished(OverlayBase overlay)
        {
            if (overlay.OverlayType != OverlayTypes.Calibration)
            {
                Select(overlay);
                return;
            }
            // The calibration line itself is not kept as an overlay. If the computed spacing is
            // not positive, nothing else changes.
            RemoveOverlay(overlay);
            double spacing = MeasureGeometry.CalibrationSpacing(MeasureGeometry.PathLength(overlay.GetCoordinates()), _calibrationLength);
            if (spacing > 0)
            {
                _pixelSpacing = spacing;
                _isChanged = true;
                RefreshOverlays();
                // Raised only when a positive spacing was set, so listeners are told only about
                // calibrations that took effect.
                if (CalibrationApplied != null)
                {
                    CalibrationApplied();
                }
            }
        }

        protected void Select(OverlayBase overlay)
        {
            if (_selectedOverlay != null)
            {
                // The previous selection is cleared first, so at most one overlay is selected.
                // Passing null just clears the selection.
                _selectedOverlay.IsSelected = false;
            }
            _selectedOverlay = overlay;
            if (overlay != null)
            {
                overlay.IsSelected = true;
                // A selected text is edited in place.
                _isChanged |= overlay is TextOverlay;
                if (OverlaySelected != null)
                {
                    OverlaySelected(overlay);
                }
            }
            RefreshOverlays();
        }

        /// <summary>
        /// Selects the overlay nearest the point within 8 view pixels, or none.
        /// </summary>
        public void SelectOverlayAt(Point image)
        {
            OverlayBase nearest = _overlays.OrderBy(o => o.DistanceTo(image)).FirstOrDefault();
            // The 8-pixel view distance is turned into image pixels by dividing by the scale; at
            // scale 2 that is 4 image pixels. With no overlays, nearest is null and the selection
            // is cleared.
            Select(nearest != null && nearest.DistanceTo(image) <= 8 / _scale ? nearest : null);
        }

        public void MoveSelectedOverlay(double dx, double dy)
        {
            if (_selectedOverlay != null)
            {
                _selectedOverlay.Move(dx, dy);
                _isChanged = true;
                RefreshOverlays();
            }
        }

        /// <summary>
        /// Removes the measures (isClear) or draws them again with the current spacing.
        /// </summary>
        public void InitializeMeasure(bool isClear)
        {
            // When isClear is false, the predicate matches nothing, so nothing is removed and only
            // the redraw happens, which uses the current spacing.
            RemoveOverlays(o => isClear && o.IsMeasure);
        }

        public void InitializeAnnotation()
        {
            RemoveOverlays(o => !o.IsMeasure);
        }

        public void DeleteSelectedOverlay()
        {
            RemoveOverlays(o => o == _selectedOverlay);
        }

        public void DeleteAllOverlays()
        {
            RemoveOverlays(o => true);
        }

        protected void RemoveOverlays(Predicate<OverlayBase> match)
        {
            if (_overlays.RemoveAll(match) > 0)
            {
                // The selection is kept only if that overlay survived the removal. _isChanged is
                // set only when something was actually removed.
                _selectedOverlay = _overlays.Contains(_selectedOverlay) ? _selectedOverlay : null;
                _isChanged = true;
            }
            RefreshOverlays();
        }

        /// <summary>
        /// The brush of new overlays and of the selected one.
        /// </summary>
        public void SetObjectBrush(Brush brush)
        {
            // A null brush is ignored. The brush becomes the one used for new overlays and also
            // recolours the selected overlay, if there is one.
            if (brush != null)
            {
                _objectBrush = brush;
                if (_selectedOverlay != null)
                {
                    _selectedOverlay.ObjectBrush = brush;
                    _isChanged = true;
                    RefreshOverlays();
                }
            }
        }

        public void SetObjectThickness(double thickness)
        {
            // A thickness of zero or less is ignored. Otherwise it applies to new overlays and to
            // the selected one.
            if (thickness > 0)
            {
                _objectThickness = thickness;
                if (_selectedOverlay != null)
                {
                    _selectedOverlay.ObjectThickness = thickness;
                    _isChanged = true;
                    RefreshOverlays();
                }
            }
        }

        public void RefreshOverlays()
        {
            if (OverlaysChanged != null)
            {
                OverlaysChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Mouse (from the view)
        /// <summary>
        /// A press selects the view; a double click opens full screen unless a drawing tool is
        /// chosen; else the mouse action gets it.
        /// </summary>
        public void OnMouseDown(Point image, Point view, int clickCount)
        {
            try
            {
                // The view is selected before the tool acts, so the tool works on the view that is
                // now current.
                if (ViewSelected != null)
                {
                    ViewSelected(this);
                }
                // A double click opens full screen only when a subscriber is attached; otherwise
                // it reaches the mouse action. Drawing tools always receive it, because they may
                // use multiple clicks.
                if (clickCount > 1 && !(_mouseAction is DrawingMouseAction) && FullScreenCall != null)
                {
                    FullScreenCall();
                }
                else if (_raw != null && _mouseAction != null)
                {
                    _mouseAction.MouseDown(this, image, view, clickCount);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void OnMouseMove(Point image, Point view)
        {
            try
            {
                if (_raw != null && _mouseAction != null)
                {
                    _mouseAction.MouseMove(this, image, view);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void OnMouseUp(Point image, Point view)
        {
            try
            {
                if (_raw != null && _mouseAction != null)
                {
                    _mouseAction.MouseUp(this, image, view);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public void OnRightClick()
        {
            if (_mouseAction != null)
            {
                // Unlike the other mouse handlers, this one does not check for a loaded image, and
                // exceptions are not caught here.
                _mouseAction.RightClick(this);
            }
        }
        #endregion

        #region INotifyPropertyChanged, IDisposable
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        protected void NotifyImageChanged()
        {
            // Notifies every property that depends on the loaded image, and then lets the overlays
            // redraw.
            foreach (string name in new string[] { "ImageSource", "ImageWidth", "ImageHeight", "ImageTransform", "InformationText", "TargetInstance" })
            {
                NotifyPropertyChanged(name);
            }
            RefreshOverlays();
        }

        public void Dispose()
        {
            // Removes all subscribers so they no longer keep this view alive. Edits not yet
            // written to the Tag by UpdateInstanceTag are lost here.
            ViewSelected = null;
            OverlaySelected = null;
            FullScreenCall = null;
            CalibrationApplied = null;
            OverlaysChanged = null;
            _raw = _pixels = null;
            _imageSource = null;
            _overlays.Clear();
            _targetInstance = null;
            _targetSeries = null;
        }
        #endregion
    }
}
