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
    /// One image view: the instance it shows (read with RayDicomFile), the window, the
    /// operations (turn, flips, filters), invert and colour map, zoom and pan, and the objects
    /// drawn over it. The view's state is kept in the instance's Tag (UpdateInstanceTag) and
    /// stored by SaveSeries.
    /// </summary>
    public class BaseImageViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Events
        /// <summary>Raised when the user clicks the view.</summary>
        public event SelectedViewEventHandler ViewSelected;
        /// <summary>Raised when an overlay gets selected or finished.</summary>
        public event SelectedOverlayEventHandler OverlaySelected;
        /// <summary>Raised by a double click (not while drawing).</summary>
        public event FullScreenCallHandler FullScreenCall;
        /// <summary>Raised when a calibration line has been applied.</summary>
        public event CalibraionCompleteEventHandler CalibrationApplied;
        /// <summary>Raised when the overlays must be drawn again.</summary>
        public event EventHandler OverlaysChanged;
        #endregion

        #region Fields
        protected Series _targetSeries;
        protected Instance _targetInstance;
        protected int _instanceIndex = -1;
        protected MouseActionBase _mouseAction;
        protected bool _useFMXControlStyle = true;
        protected bool _isSelected;
        protected int _windowIndex;
        protected bool _isWindowIndexVisibility;
        protected bool _isCalibrationMode;
        protected double _calibrationLength = 10;

        // Pixels as read (_raw) and after the operations (_pixels).
        protected ushort[] _raw;
        protected int _rawWidth;
        protected int _rawHeight;
        protected ushort[] _pixels;
        protected int _width;
        protected int _height;
        protected int _channels = 1;
        protected int _maxValue = 255;
        protected int _pixelOffset;

        protected double _windowCenter;
        protected double _windowWidth;
        protected double _defaultCenter;
        protected double _defaultWidth;
        protected bool _isInvert;
        protected bool _isColorMapping;
        protected List<ImageOperation> _operations = new List<ImageOperation>();
        protected BitmapSource _imageSource;

        protected double _scale = 1;
        protected double _panX;
        protected double _panY;
        protected double _viewWidth;
        protected double _viewHeight;
        protected double[] _magnifyBackup;

        protected List<OverlayBase> _overlays = new List<OverlayBase>();
        protected OverlayBase _selectedOverlay;
        protected double _pixelSpacing;
        protected Brush _objectBrush = Brushes.Yellow;
        protected double _objectThickness = 2;
        protected ImplantObject _selectedImplant;
        protected bool _isChanged;
        protected HashSet<Instance> _changedInstances = new HashSet<Instance>();
        #endregion

        #region Properties
        public Series TargetSeries
        {
            get { return _targetSeries; }
            set
            {
                try
                {
                    if (value == null || value.Count == 0)
                    {
                        _targetSeries = value;
                        _instanceIndex = -1;
                        SetInstance(null);
                    }
                    else
                    {
                        int index = _targetSeries == value && _instanceIndex >= 0 && _instanceIndex < value.Count ? _instanceIndex : 0;
                        _targetSeries = value;
                        _instanceIndex = index;
                        SetInstance(value[index]);
                    }
                    NotifyPropertyChanged("TargetSeries");
                    NotifyPropertyChanged("InstanceIndex");
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// The shown image; setting it also makes its series the target series.
        /// </summary>
        public Instance TargetInstance
        {
            get { return _targetInstance; }
            set
            {
                try
                {
                    if (value != null && value.Parent != null)
                    {
                        _targetSeries = value.Parent;
                    }
                    _instanceIndex = value != null && _targetSeries != null ? _targetSeries.IndexOf(value) : -1;
                    SetInstance(value);
                    NotifyPropertyChanged("TargetSeries");
                    NotifyPropertyChanged("InstanceIndex");
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// The position of the shown image in its series (-1 when none).
        /// </summary>
        public int InstanceIndex
        {
            get { return _instanceIndex; }
            set
            {
                if (_targetSeries != null && value >= 0 && value < _targetSeries.Count)
                {
                    _instanceIndex = value;
                    SetInstance(_targetSeries[value]);
                    NotifyPropertyChanged("InstanceIndex");
                }
            }
        }

        /// <summary>
        /// The DICOM modality of the shown series (empty when none).
        /// </summary>
        public string Modality
        {
            get { return _targetSeries != null ? _targetSeries.Modality : string.Empty; }
        }

        public MouseActionBase MouseAction
        {
            get { return _mouseAction; }
            set
            {
                _mouseAction = value;
                NotifyPropertyChanged("MouseAction");
            }
        }

        /// <summary>
        /// The small FMX frame (true) or the normal view frame.
        /// </summary>
        public bool UseFMXControlStyle
        {
            get { return _useFMXControlStyle; }
            set
            {
                _useFMXControlStyle = value;
                NotifyPropertyChanged("UseFMXControlStyle");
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

        /// <summary>
        /// The view's number (1..4) shown while a thumbnail menu is open.
        /// </summary>
        public int WindowIndex
        {
            get { return _windowIndex; }
            set
            {
                _windowIndex = value;
                NotifyPropertyChanged("WindowIndex");
            }
        }

        public bool IsWindowIndexVisibility
        {
            get { return _isWindowIndexVisibility; }
            set
            {
                _isWindowIndexVisibility = value;
                NotifyPropertyChanged("IsWindowIndexVisibility");
            }
        }

        public bool IsCalibrationMode
        {
            get { return _isCalibrationMode; }
            set
            {
                _isCalibrationMode = value;
                NotifyPropertyChanged("IsCalibrationMode");
            }
        }

        /// <summary>
        /// The real length (mm) of the calibration line the user draws.
        /// </summary>
        public double CalibrationLength
        {
            get { return _calibrationLength; }
            set
            {
                _calibrationLength = value;
                NotifyPropertyChanged("CalibrationLength");
            }
        }

        public BitmapSource ImageSource
        {
            get { return _imageSource; }
        }

        public int ImageWidth
        {
            get { return _width; }
        }

        public int ImageHeight
        {
            get { return _height; }
        }

        /// <summary>
        /// Image pixels to view pixels: the zoom, centred in the view, moved by the pan.
        /// </summary>
        public Transform ImageTransform
        {
            get
            {
                Point offset = GetOffset();
                return new MatrixTransform(_scale, 0, 0, _scale, offset.X, offset.Y);
            }
        }

        public double Scale
        {
            get { return _scale; }
        }

        /// <summary>
        /// mm per image pixel (from the file or a calibration); 0 when unknown.
        /// </summary>
        public double PixelSpacing
        {
            get { return _pixelSpacing; }
        }

        public IList<OverlayBase> Overlays
        {
            get { return _overlays; }
        }

        public OverlayBase SelectedOverlay
        {
            get { return _selectedOverlay; }
        }

        public ImplantObject SelectedImplant
        {
            get { return _selectedImplant; }
            set { _selectedImplant = value; }
        }

        public double WindowCenter
        {
            get { return _windowCenter - _pixelOffset; }
        }

        public double WindowWidth
        {
            get { return _windowWidth; }
        }

        public bool IsInvert
        {
            get { return _isInvert; }
        }

        public bool IsColorMapping
        {
            get { return _isColorMapping; }
        }

        public IList<ImageOperation> Operations
        {
            get { return _operations; }
        }

        /// <summary>
        /// Whether a shown image was changed since the last save.
        /// </summary>
        public bool NeedSave
        {
            get { return _isChanged || _changedInstances.Count > 0; }
        }

        /// <summary>
        /// The text in the view's corner: patient, image number and window.
        /// </summary>
        public string InformationText
        {
            get
            {
                if (_targetInstance == null)
                {
                    return string.Empty;
                }
                string patient = _targetSeries != null && _targetSeries.Parent != null && _targetSeries.Parent.Parent != null ? _targetSeries.Parent.Parent.DisplayName : string.Empty;
                return string.Format(CultureInfo.InvariantCulture, "{0}\n{1} {2}/{3}\nW:{4:0} L:{5:0}", patient, Modality, _instanceIndex + 1,
                    _targetSeries != null ? _targetSeries.Count : 1, _windowWidth, WindowCenter);
            }
        }
        #endregion

        #region Loading
        /// <summary>
        /// Keeps the state of the image being left in its Tag, then reads the new one.
        /// </summary>
        protected void SetInstance(Instance instance)
        {
            if (instance == _targetInstance && instance != null)
            {
                return;
            }
            if (_targetInstance != null && _isChanged)
            {
                UpdateInstanceTag();
            }
            _targetInstance = instance;
            LoadImage();
        }

        /// <summary>
        /// Reads the instance's file (downloading it first when there is no local copy) and
        /// restores the state kept in its Tag.
        /// </summary>
        protected void LoadImage()
        {
            try
            {
                ClearImage();
                if (_targetInstance == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(_targetInstance.ImagePath) || !File.Exists(_targetInstance.ImagePath))
                {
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
                int bitsStored = file.BitsStored > 0 ? file.BitsStored : Math.Max(8, file.BitsAllocated);
                _raw = ImageProcessor.DecodeSamples(file.PixelData, file.BitsAllocated, file.PixelRepresentation == 1, _rawWidth * _rawHeight * _channels, out _pixelOffset);
                _maxValue = _pixelOffset > 0 ? 65535 : (1 << Math.Min(16, bitsStored)) - 1;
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
                // MONOCHROME1 shows the lowest values white.
                _isInvert = file.PhotometricInterpretation == "MONOCHROME1";
                _pixelSpacing = ReadSpacing(file.GetTagValue(0x0028, 0x0030));
                if (_pixelSpacing <= 0)
                {
                    _pixelSpacing = ReadSpacing(file.GetTagValue(0x0018, 0x1164));
                }
                _windowCenter = _defaultCenter;
                _windowWidth = _defaultWidth;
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
                NotifyImageChanged();
            }
        }

        protected void ClearImage()
        {
            _raw = null;
            _pixels = null;
            _width = _height = _rawWidth = _rawHeight = 0;
            _imageSource = null;
            _operations.Clear();
            _overlays.Clear();
            _selectedOverlay = null;
            _isInvert = false;
            _isColorMapping = false;
            _pixelSpacing = 0;
            _pixelOffset = 0;
            _isChanged = false;
        }

        protected static double ReadSpacing(string text)
        {
            double value;
            if (!string.IsNullOrEmpty(text) && double.TryParse(text.Split('\\')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Copies the instance's file from the image volume to its local path.
        /// </summary>
        protected bool Download()
        {
            if (_targetInstance == null || string.IsNullOrEmpty(_targetInstance.ImageServerFullPath))
            {
                return false;
            }
            lock (_targetInstance.LockObject)
            {
                return AdaptorDataFactory.DownloadFile(!AdministratorConfig.Handle.IsUpload, _targetInstance.ImageServerFullPath, _targetInstance.ImagePath, false);
            }
        }

        /// <summary>
        /// Downloads the shown image again and shows it.
        /// </summary>
        public void ImageDownload()
        {
            try
            {
                if (_targetInstance != null)
                {
                    Download();
                    LoadImage();
                }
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
            try
            {
                if (_targetInstance != null && _isChanged)
                {
                    UpdateInstanceTag();
                }
                LoadImage();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Tag
        /// <summary>
        /// Writes the view's state into the instance's Tag:
        /// &lt;Tag&gt;&lt;Windowing&gt;&lt;Width/&gt;&lt;Center/&gt;&lt;/Windowing&gt;&lt;Process/&gt;&lt;Overlays/&gt;&lt;/Tag&gt;.
        /// </summary>
        public void UpdateInstanceTag()
        {
            try
            {
                if (_targetInstance == null || _raw == null)
                {
                    return;
                }
                XElement overlays = new XElement("Overlays");
                foreach (OverlayBase overlay in _overlays)
                {
                    overlays.Add(overlay.ToXml());
                }
                XElement tag = new XElement("Tag",
                    new XElement("Windowing",
                        new XElement("Width", _windowWidth.ToString(CultureInfo.InvariantCulture)),
                        new XElement("Center", WindowCenter.ToString(CultureInfo.InvariantCulture))),
                    new XElement("Process",
                        new XAttribute("Invert", _isInvert),
                        new XAttribute("ColorMapping", _isColorMapping),
                        new XAttribute("Operations", string.Join(",", _operations)),
                        new XAttribute("PixelSpacing", _pixelSpacing.ToString(CultureInfo.InvariantCulture))),
                    overlays);
                _targetInstance.Tag = tag.ToString(SaveOptions.DisableFormatting);
                if (_isChanged)
                {
                    _changedInstances.Add(_targetInstance);
                    _isChanged = false;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        protected void ReadTag(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            try
            {
                XElement tag = XElement.Parse(text);
                XElement windowing = tag.Element("Windowing");
                double value;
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
                    _isInvert = (bool?)process.Attribute("Invert") ?? _isInvert;
                    _isColorMapping = (bool?)process.Attribute("ColorMapping") ?? false;
                    foreach (string name in ((string)process.Attribute("Operations") ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        _operations.Add((ImageOperation)Enum.Parse(typeof(ImageOperation), name));
                    }
                    double spacing = ReadSpacing((string)process.Attribute("PixelSpacing"));
                    if (spacing > 0)
                    {
                        _pixelSpacing = spacing;
                    }
                }
                XElement overlays = tag.Element("Overlays");
                if (overlays != null)
                {
                    foreach (XElement element in overlays.Elements("Overlay"))
                    {
                        OverlayBase overlay = OverlayBase.FromXml(element);
                        if (overlay != null)
                        {
                            _overlays.Add(overlay);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Stores the Tag of the changed images (all changed images of the series when isAll,
        /// else only the shown one) in the database.
        /// </summary>
        public void SaveSeries(bool isAll)
        {
            try
            {
                UpdateInstanceTag();
                List<Instance> targets = isAll ? _changedInstances.ToList() : _changedInstances.Where(i => i == _targetInstance).ToList();
                foreach (Instance instance in targets)
                {
                    if (DataConnector.Handle != null && DataConnector.Handle.EditInstanceTag(instance.InstanceID, instance.Tag))
                    {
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
        /// Runs the operations over the read pixels and draws the result.
        /// </summary>
        protected void Process()
        {
            if (_raw == null)
            {
                return;
            }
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
        /// Windows the processed pixels into an 8-bit picture (grey, colour mapped or RGB).
        /// </summary>
        protected void Render()
        {
            if (_pixels == null)
            {
                return;
            }
            byte[] bytes = ImageProcessor.ApplyWindow(_pixels, _windowCenter, _windowWidth, _isInvert);
            BitmapSource source;
            if (_channels == 3)
            {
                source = BitmapSource.Create(_width, _height, 96, 96, PixelFormats.Rgb24, null, bytes, _width * 3);
            }
            else
            {
                BitmapPalette palette = _isColorMapping ? GetColorPalette() : null;
                source = palette != null
                    ? BitmapSource.Create(_width, _height, 96, 96, PixelFormats.Indexed8, palette, bytes, _width)
                    : BitmapSource.Create(_width, _height, 96, 96, PixelFormats.Gray8, null, bytes, _width);
            }
            source.Freeze();
            _imageSource = source;
            NotifyPropertyChanged("ImageSource");
            NotifyPropertyChanged("InformationText");
        }

        private static BitmapPalette _colorPalette;

        /// <summary>
        /// Makes the colour map be read again (after the settings changed).
        /// </summary>
        public static void ResetColorPalette()
        {
            _colorPalette = null;
        }

        /// <summary>
        /// The named table of ColorMappingTable.xml in the config folder, stretched to 256
        /// colours; null when the file or the table is missing.
        /// </summary>
        protected static BitmapPalette GetColorPalette()
        {
            if (_colorPalette != null)
            {
                return _colorPalette;
            }
            try
            {
                string path = Path.Combine(CommonConfig.Handle.ConfigPath, "ColorMappingTable.xml");
                if (!File.Exists(path))
                {
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, "Color mapping table missing - " + path);
                    return null;
                }
                XElement table = XElement.Load(path).Elements("Table").FirstOrDefault(t => (string)t.Attribute("Name") == CommonConfig.Handle.ColorMappingName);
                if (table == null)
                {
                    return null;
                }
                List<Color> colors = table.Elements().Select(e => (Color)ColorConverter.ConvertFromString(e.Attribute("Value").Value)).ToList();
                if (colors.Count == 0)
                {
                    return null;
                }
                List<Color> stretched = new List<Color>();
                for (int i = 0; i < 256; i++)
                {
                    stretched.Add(colors[i * colors.Count / 256]);
                }
                _colorPalette = new BitmapPalette(stretched);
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
            foreach (OverlayBase overlay in _overlays)
            {
                for (int i = 0; i < overlay.Points.Count; i++)
                {
                    double x = overlay.Points[i].X;
                    double y = overlay.Points[i].Y;
                    ImageProcessor.MapPoint(operation, ref x, ref y, _width, _height);
                    overlay.Points[i] = new Point(x, y);
                }
            }
            _operations.Add(operation);
            _pixels = ImageProcessor.Apply(operation, _pixels, ref _width, ref _height, _channels, _maxValue);
            _isChanged = true;
            Render();
            if (operation == ImageOperation.Rotate)
            {
                FitToView();
            }
            NotifyImageChanged();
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
            if (_channels == 3)
            {
                return;
            }
            _isColorMapping = !_isColorMapping;
            _isChanged = true;
            Render();
        }

        /// <summary>
        /// Takes back the filters, invert, colour map and window; turns and flips stay.
        /// </summary>
        public void InitializeProcess()
        {
            if (_raw == null)
            {
                return;
            }
            _operations.RemoveAll(o => o == ImageOperation.Median || o == ImageOperation.Sharpen);
            _isInvert = false;
            _isColorMapping = false;
            _windowCenter = _defaultCenter;
            _windowWidth = _defaultWidth;
            _isChanged = true;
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
            List<ImageOperation> operations = _operations.ToList();
            int width = _width;
            int height = _height;
            for (int index = operations.Count - 1; index >= 0; index--)
            {
                if (operations[index] == ImageOperation.Rotate)
                {
                    int temp = width;
                    width = height;
                    height = temp;
                }
                foreach (OverlayBase overlay in _overlays)
                {
                    for (int i = 0; i < overlay.Points.Count; i++)
                    {
                        double x = overlay.Points[i].X;
                        double y = overlay.Points[i].Y;
                        ImageProcessor.UnmapPoint(operations[index], ref x, ref y, width, height);
                        overlay.Points[i] = new Point(x, y);
                    }
                }
            }
            _operations.Clear();
            InitializeProcess();
            FitToView();
            NotifyImageChanged();
        }
        #endregion

        #region Zoom, pan and window
        protected Point GetOffset()
        {
            return new Point((_viewWidth - _width * _scale) / 2 + _panX, (_viewHeight - _height * _scale) / 2 + _panY);
        }

        /// <summary>
        /// The view tells its size so the image can be fitted.
        /// </summary>
        public void SetViewSize(double width, double height)
        {
            bool first = _viewWidth <= 0 || _viewHeight <= 0;
            _viewWidth = width;
            _viewHeight = height;
            if (first)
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
                SetZoom(Math.Min(_viewWidth / _width, _viewHeight / _height), 0, 0);
            }
        }

        /// <summary>
        /// Fits the image's width to the view's width.
        /// </summary>
        public void HorizontalFiton()
        {
            if (_width > 0 && _viewWidth > 0)
            {
                SetZoom(_viewWidth / _width, 0, 0);
            }
        }

        /// <summary>
        /// Fits the image's height to the view's height.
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
            ZoomAt(_scale * factor, new Point(_viewWidth / 2, _viewHeight / 2), new Point((_viewWidth / 2 - offset.X) / _scale, (_viewHeight / 2 - offset.Y) / _scale));
        }

        /// <summary>
        /// Sets the zoom so that the image point lies under the view point.
        /// </summary>
        protected void ZoomAt(double scale, Point view, Point image)
        {
            scale = Math.Max(0.02, Math.Min(50, scale));
            double offsetX = view.X - image.X * scale;
            double offsetY = view.Y - image.Y * scale;
            SetZoom(scale, offsetX - (_viewWidth - _width * scale) / 2, offsetY - (_viewHeight - _height * scale) / 2);
        }

        public void Magnify(Point image, Point view)
        {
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
            if (_pixels == null)
            {
                return;
            }
            double step = Math.Max(1, (_maxValue + 1) / 512.0);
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
        /// A new overlay of the type in the chosen brush and thickness; null for an implant
        /// when no implant model is chosen.
        /// </summary>
        public OverlayBase CreateOverlay(OverlayTypes overlayType)
        {
            OverlayBase overlay;
            if (overlayType == OverlayTypes.Implant)
            {
                if (_selectedImplant == null)
                {
                    return null;
                }
                overlay = new ImplantOverlay(_selectedImplant);
            }
            else if (overlayType == OverlayTypes.Text)
            {
                overlay = new TextOverlay(string.Empty);
            }
            else
            {
                overlay = new OverlayBase(overlayType);
            }
            overlay.ObjectBrush = _objectBrush;
            overlay.ObjectThickness = _objectThickness;
            return overlay;
        }

        public void AddOverlay(OverlayBase overlay)
        {
            if (_raw == null || overlay == null)
            {
                return;
            }
            _overlays.Add(overlay);
            _isChanged = true;
            RefreshOverlays();
        }

        public void RemoveOverlay(OverlayBase overlay)
        {
            if (overlay != null && _overlays.Remove(overlay))
            {
                if (_selectedOverlay == overlay)
                {
                    _selectedOverlay = null;
                }
                _isChanged = true;
                RefreshOverlays();
            }
        }

        /// <summary>
        /// A drawn overlay is complete: a calibration line sets the pixel spacing, the others
        /// become the selection.
        /// </summary>
        public void OverlayFinished(OverlayBase overlay)
        {
            if (overlay.OverlayType == OverlayTypes.Calibration)
            {
                RemoveOverlay(overlay);
                double spacing = MeasureGeometry.CalibrationSpacing(MeasureGeometry.PathLength(overlay.GetCoordinates()), _calibrationLength);
                if (spacing > 0)
                {
                    _pixelSpacing = spacing;
                    _isChanged = true;
                    RefreshOverlays();
                    if (CalibrationApplied != null)
                    {
                        CalibrationApplied();
                    }
                }
                return;
            }
            Select(overlay);
        }

        protected void Select(OverlayBase overlay)
        {
            if (_selectedOverlay != null)
            {
                _selectedOverlay.IsSelected = false;
            }
            _selectedOverlay = overlay;
            if (overlay != null)
            {
                overlay.IsSelected = true;
                if (OverlaySelected != null)
                {
                    OverlaySelected(overlay);
                }
            }
            RefreshOverlays();
        }

        /// <summary>
        /// Selects the overlay nearest the point (within 8 view pixels), or none.
        /// </summary>
        public void SelectOverlayAt(Point image)
        {
            OverlayBase nearest = null;
            double best = 8 / _scale;
            foreach (OverlayBase overlay in _overlays)
            {
                double distance = overlay.DistanceTo(image);
                if (distance <= best)
                {
                    best = distance;
                    nearest = overlay;
                }
            }
            Select(nearest);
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
            if (isClear)
            {
                RemoveOverlays(o => o.IsMeasure);
            }
            RefreshOverlays();
        }

        public void InitializeAnnotation()
        {
            RemoveOverlays(o => !o.IsMeasure);
        }

        public void DeleteSelectedOverlay()
        {
            RemoveOverlay(_selectedOverlay);
        }

        public void DeleteAllOverlays()
        {
            RemoveOverlays(o => true);
        }

        protected void RemoveOverlays(Func<OverlayBase, bool> match)
        {
            if (_overlays.RemoveAll(o => match(o)) > 0)
            {
                if (!_overlays.Contains(_selectedOverlay))
                {
                    _selectedOverlay = null;
                }
                _isChanged = true;
            }
            RefreshOverlays();
        }

        /// <summary>
        /// The brush for new overlays and the selected one.
        /// </summary>
        public void SetObjectBrush(Brush brush)
        {
            _objectBrush = brush ?? _objectBrush;
            if (_selectedOverlay != null && brush != null)
            {
                _selectedOverlay.ObjectBrush = brush;
                _isChanged = true;
                RefreshOverlays();
            }
        }

        public void SetObjectThickness(double thickness)
        {
            _objectThickness = thickness > 0 ? thickness : _objectThickness;
            if (_selectedOverlay != null && thickness > 0)
            {
                _selectedOverlay.ObjectThickness = thickness;
                _isChanged = true;
                RefreshOverlays();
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
        /// A press in the view: selects the view, opens full screen on a double click with the
        /// non-drawing tools, else passes it to the mouse action.
        /// </summary>
        public void OnMouseDown(Point image, Point view, int clickCount)
        {
            try
            {
                if (ViewSelected != null)
                {
                    ViewSelected(this);
                }
                if (_raw == null || _mouseAction == null)
                {
                    return;
                }
                if (clickCount > 1 && !(_mouseAction is DrawingMouseAction) && FullScreenCall != null)
                {
                    FullScreenCall();
                    return;
                }
                _mouseAction.MouseDown(this, image, view, clickCount);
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
            try
            {
                if (_mouseAction != null)
                {
                    _mouseAction.RightClick(this);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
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
            NotifyPropertyChanged("ImageSource");
            NotifyPropertyChanged("ImageWidth");
            NotifyPropertyChanged("ImageHeight");
            NotifyPropertyChanged("ImageTransform");
            NotifyPropertyChanged("InformationText");
            NotifyPropertyChanged("TargetInstance");
            RefreshOverlays();
        }

        public void Dispose()
        {
            ViewSelected = null;
            OverlaySelected = null;
            FullScreenCall = null;
            CalibrationApplied = null;
            OverlaysChanged = null;
            ClearImage();
            _targetInstance = null;
            _targetSeries = null;
        }
        #endregion
    }
}
