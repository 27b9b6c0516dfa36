/*
 * Exposes the window's named views and menu toggles as read-only properties and builds three
 * toolbars and an object configuration panel on first access, placing each in its container.
 * Window, title bar and button events are passed on to the MainWindowModel held in DataContext. A
 * hook on the window handle receives WM_COPYDATA text, splits it on '/', and hands the parts to
 * the model. Menu toggles act as one group: the last one checked wins, its model click runs on a
 * later dispatcher pass, and each screen's visibility follows the toggles, with configuration
 * covering the rest.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Ray.Aproject.SmartDent.ViewModels;
using Ray.Aproject.UtilityModule.Structure;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.Views.MultiView;
using Ray.Aproject.ImageViewModule.Views.FMXView;
using Ray.Aproject.ImageViewModule.Views.ThumbnailView;
using Ray.Aproject.LogModule;
using Ray.Aproject.PatientViewModule.Views;
using Ray.Aproject.ImportViewModule;
using Ray.Aproject.ExportViewModule;
using Ray.Aproject.ImageViewModule.Views;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;
using Ray.Aproject.ConfigModule;

namespace Ray.Aproject.SmartDent
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These properties only hand out elements named in the window's markup; none of them
        /// creates anything.
        /// </summary>
        public SearchViewForViewer SearchView
        {
            get { return _patientSearchView; }
        }

        public PatientsThumbnailView PatientsThumbnailView
        {
            get { return _thumbnailView; }
        }
        public ImplantSelectingView ImplantView
        {
            get { return _implantView; }
        }

        public MultiView MultiView
        {
            get { return _multiView; }
        }


        /// <summary>
        /// Stays null until MultiViewToolbar is first read.
        /// </summary>
        ImageViewModule.Views.MultiViewToolbarView _multiViewToolbar;
        public ImageViewModule.Views.MultiViewToolbarView MultiViewToolbar
        {
            get
            {
                // The first read creates the toolbar and adds it at the top of the multi view
                // container; later reads return that same instance.
                if (_multiViewToolbar == null)
                {
                    _multiViewToolbar = new ImageViewModule.Views.MultiViewToolbarView();
                    // If the FMX toolbar already exists, this toolbar reuses its view model, so
                    // both toolbars bind to one ViewToolbarViewModel whichever is built first.
                    _multiViewToolbar.DataContext =
                    _fmxViewToolbar == null ? new ViewToolbarViewModel()
                    : this._fmxViewToolbar.DataContext;
                    _multiViewContainer.Children.Add(_multiViewToolbar);
                    _multiViewToolbar.VerticalAlignment = VerticalAlignment.Top;
                    _multiViewToolbar.HorizontalAlignment = HorizontalAlignment.Stretch;
                    _multiViewToolbar.Margin = new Thickness(0, 5, 0, 0);
                }
                return _multiViewToolbar;
            }
        }

        public FMXView FMXView
        {
            get { return _fmxView;}
        }


        /// <summary>
        /// Stays null until FMXViewToolbar is first read; OnSizeChanged does nothing while it is
        /// null.
        /// </summary>
        ImageViewModule.Views.FMXViewToolbarView _fmxViewToolbar;
        public ImageViewModule.Views.FMXViewToolbarView FMXViewToolbar
        {

            get
            {
                if (_fmxViewToolbar == null)
                {
                    _fmxViewToolbar = new ImageViewModule.Views.FMXViewToolbarView();
                    // Mirrors the multi toolbar: whichever toolbar is built second takes the first
                    // one's view model.
                    _fmxViewToolbar.DataContext =
                    _multiViewToolbar == null ? new ViewToolbarViewModel() 
                    : this._multiViewToolbar.DataContext;
                    _fmxViewContainer.Children.Add(_fmxViewToolbar);
                    _fmxViewToolbar.VerticalAlignment = VerticalAlignment.Top;
                    _fmxViewToolbar.HorizontalAlignment = HorizontalAlignment.Center;
                    _fmxViewToolbar.Margin = new Thickness(0, 5, 0, 0);
                    // Applies the width rule now that the toolbar exists, because OnSizeChanged
                    // returned early on every earlier call.
                    OnSizeChanged(this, null);
                }
                return _fmxViewToolbar;
            }
        }

        public Border TitleBorder
        {
            get { return this._title; }
        }



        ImageToolbarView _imageToolbar;
        public ImageViewModule.Views.ImageToolbarView ImageToolbarView
        {
            get
            {
                // Built on first read with its own BaseImageToolbarViewModel, not shared with the
                // view toolbars.
                if (_imageToolbar == null)
                {
                    _imageToolbar = new ImageViewModule.Views.ImageToolbarView();
                    _imageToolbar.DataContext = new ImageViewModule.ViewModels.BaseImageToolbarViewModel();
                    // Inserting at index 0 makes the toolbar draw beneath the image view's other
                    // children that have the same z-index, and it spans three grid rows.
                    _imageView.Children.Insert(0, _imageToolbar);
                    Grid.SetRowSpan(_imageToolbar, 3);
                    _imageToolbar.Margin = new Thickness(5, -3, 14, 0);
                }
                return _imageToolbar;
            }
        }


        ObjectConfigurationView _objectConfigurationView;
        public ObjectConfigurationView ObjectConfigurationView
        {
            get
            {
                // Added to row 1 of the base grid, spanning three columns, and starts collapsed,
                // so callers must set Visibility to show it. A z-index of 3 draws it above
                // siblings with a lower z-index.
                if (_objectConfigurationView == null)
                {
                    _objectConfigurationView = new ObjectConfigurationView();
                    _objectConfigurationView.DataContext = new ImageViewModule.ViewModels.ObjectConfigurationViewModel();
                    _baseGrid.Children.Add(_objectConfigurationView);
                    Grid.SetRow(_objectConfigurationView, 1);
                    Grid.SetColumnSpan(_objectConfigurationView, 3);
                    _objectConfigurationView.HorizontalAlignment = HorizontalAlignment.Left;
                    _objectConfigurationView.VerticalAlignment = VerticalAlignment.Top;
                    _objectConfigurationView.Visibility = Visibility.Collapsed;
                    Panel.SetZIndex(_objectConfigurationView, 3);
                }
                return _objectConfigurationView;
            }
        }

        public ImportView ImportView { get { return _importView; } }
        public ExportViewViewer ExportView { get { return _exportView; } }

        public Ray.Aproject.SmartDent.Views.ConfigView ConfigView
        {
            get { return _configurationView; }
        }


        public System.Windows.Controls.Primitives.ToggleButton SearchViewButton
        {
            get { return _searchButton; }
        }

        public System.Windows.Controls.Primitives.ToggleButton ImageViewButton
        {
            get { return _normalButton; }
        }

        public System.Windows.Controls.Primitives.ToggleButton FMXViewButton
        {
            get { return _fmxButton; }
        }

        public System.Windows.Controls.Primitives.ToggleButton ImportViewButton
        {
            get { return _importButton; }
        }

        public System.Windows.Controls.Primitives.ToggleButton ExportViewButton
        {
            get { return _exportButton; }
        }

        /// <summary>
        /// DataContext is set before InitializeComponent so that markup bindings resolve against
        /// the model as they are created.
        /// </summary>
        public MainWindow()
        {
            try
            {
                this.DataContext = new MainWindowModel();
                InitializeComponent();

                this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
                this.SizeChanged += new SizeChangedEventHandler(OnWindowSizeChanged);
                // Sets each screen's starting visibility from the toggles' initial IsChecked
                // values.
                OnScreenToggled(null, null);
            }
            catch (Exception ex)
            {
                // Failures while building the window are logged and not rethrown.
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Turns on focus tracking for the input panel when the created object supports
        /// IInputPanelConfiguration. Any exception here is dropped without logging.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InputPanelConfiguration inputPanelConfiguration = new InputPanelConfiguration();
                IInputPanelConfiguration valueInterface = inputPanelConfiguration as IInputPanelConfiguration;
                if (valueInterface != null)
                {
                    valueInterface.EnableFocusTracking();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The hook needs the window's HWND, which exists only once the source is initialized, so
        /// it cannot be added in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Only WM_COPYDATA is acted on; every message, handled or not, gets a zero result.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == IMSConst.WM_COPYDATA)
            {
                // lParam points to the sender's COPYDATASTRUCT, and lpData is read as a string.
                COPYDATASTRUCT cps =
                   (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                Console.WriteLine(String.Format("ReceiveMessage(\"{0}\")", cps.lpData));
                LogWriter.WriteLog(LogWriter.LOG_TYPE.RECEIVE_WMCOPYDATA, string.Format("ReceiveMessage({0})", cps.lpData));
                // The message is marked handled before its text is checked, so malformed text is
                // still handled.
                handled = true;

                string param = cps.lpData;
                if (param == null)
                {
                    return IntPtr.Zero;
                }
                // Parts are name-free positional fields: the first two go to the model as they
                // are, the third must parse as a DateTime and the fourth as an int. For example,
                // "a/b/c" has three parts and is skipped with no further log, while "a/b/c/d/e"
                // uses only the first four. The date part cannot contain '/' itself.
                string[] items = param.Split('/');
                if (items.Length > 3)
                {
                    DateTime studyDate;
                    int number;
                    if (DateTime.TryParse(items[2], out studyDate) && int.TryParse(items[3], out number))
                    {
                        ((MainWindowModel)DataContext).ExcuteParam(items[0], items[1], studyDate, number);
                    }
                    else
                    {
                        // A payload with four or more parts whose date or number fails to parse is
                        // logged and otherwise ignored.
                        LogWriter.WriteLog(LogWriter.LOG_TYPE.RECEIVE_WMCOPYDATA, string.Format("InvalidMessage({0})", param));
                    }
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets the FMX toolbar's patient info combo width from the window width: below 1280 it is
        /// 150, above 1600 it is 470, and in between it is 150 + (width − 1280). So 1280 gives 150,
        /// 1440 gives 310 and 1600 gives 470, and the width changes continuously across both
        /// limits.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (_fmxViewToolbar == null) return;
                if (this.ActualWidth < 1280)
                {
                    ((System.Windows.Controls.ComboBox)this.FMXViewToolbar.FindName("patientInfoComboBox")).Width = 150;
                }
                else if (1600 < this.ActualWidth)
                {
                    ((System.Windows.Controls.ComboBox)this.FMXViewToolbar.FindName("patientInfoComboBox")).Width = 470;

                }
                else
                {
                    ((System.Windows.Controls.ComboBox)this.FMXViewToolbar.FindName("patientInfoComboBox")).Width = 150 + (this.ActualWidth - 1280);
                }



            }
            catch (Exception ex)
            {
                // A missing or differently typed patientInfoComboBox ends up here and is logged.
                LogWriter.WriteException(ex);
            }
        }

        #region View joins

        /// <summary>
        /// Every handler below casts DataContext again on each call, so it always reaches the
        /// MainWindowModel that DataContext holds at that moment.
        /// </summary>
        private MainWindowModel Model
        {
            get { return (MainWindowModel)DataContext; }
        }

        /// <summary>
        /// The handlers from here on only forward their event to the matching model method, passing
        /// sender and args where the model takes them.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Model.OnWindowLoaded(sender, e);
        }

        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Model.OnWindowSizeChanged(sender, e);
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            Model.ClosingMainWindow(sender, e);
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            Model.ClosedMainWindow();
        }

        /// <summary>
        /// Press, move and release on the title bar reach the model as three separate calls with
        /// the same sender and args.
        /// </summary>
        private void OnTitleDown(object sender, MouseButtonEventArgs e)
        {
            Model.OnLButtonDown(sender, e);
        }

        private void OnTitleMove(object sender, MouseEventArgs e)
        {
            Model.OnMouseMove(sender, e);
        }

        private void OnTitleUp(object sender, MouseButtonEventArgs e)
        {
            Model.OnLButtonUp(sender, e);
        }

        private void OnKeyboardClick(object sender, RoutedEventArgs e)
        {
            Model.ScreenKeyboard();
        }

        private void OnConnectClick(object sender, RoutedEventArgs e)
        {
            Model.ConnectWindow();
        }

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            Model.AboutWindow();
        }

        private void OnHideClick(object sender, RoutedEventArgs e)
        {
            Model.HideWindow();
        }

        private void OnWinSizeClick(object sender, RoutedEventArgs e)
        {
            Model.ScreenSizeChanged();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Model.CloseWindow();
        }

        private void OnExportClick(object sender, RoutedEventArgs e)
        {
            Model.ClickedExport();
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            Model.RefreshPatients();
        }

        private void OnOlderInstanceClick(object sender, RoutedEventArgs e)
        {
            Model.OlderInstance();
        }

        private void OnNewerInstanceClick(object sender, RoutedEventArgs e)
        {
            Model.NewerInstance();
        }

        /// <summary>
        /// Checking the config toggle (by a click or by the model) prepares the configuration
        /// screen first, while it is still hidden, and then shows it.
        /// </summary>
        private void OnConfigChecked(object sender, RoutedEventArgs e)
        {
            // The model prepares the screen before OnScreenToggled makes it visible.
            Model.ConfigWindow();
            OnScreenToggled(sender, e);
        }

        /// <summary>
        /// Unchecking the config toggle by hand cancels the configuration screen.
        /// </summary>
        private void OnConfigClick(object sender, RoutedEventArgs e)
        {
            // IsChecked can be false or null; both count as unchecked and cancel the
            // configuration.
            if (configButton.IsChecked != true)
            {
                ((ConfigurationViewModel)_configurationView.DataContext).CancelConfiguration(sender, e);
            }
        }

        /// <summary>
        /// Each menu toggle is its own group: the one turned on pushes its true to the model first,
        /// then the Multi or FMX view is switched to and the others are turned off, so the model's
        /// setters and click methods still see the screen being left (calibration applied on
        /// leaving the multi view, FMX edits saved before the multi view reloads). A check made in
        /// code switches the view as a click does. The last toggle turned on wins.
        /// </summary>
        private void OnMenuChecked(object sender, RoutedEventArgs e)
        {
            // Records the latest toggle before deferring, so the deferred step can tell whether a
            // newer toggle has been checked since.
            _checkedMenu = sender;
            // Screens are shown right away; the other toggles are unchecked only in the deferred
            // step.
            OnScreenToggled(sender, e);
            // Example: if search and then FMX are checked in one pass, _checkedMenu ends as FMX.
            // The search callback then makes no model call but unchecks search, and the FMX
            // callback calls FMXViewClick.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sender == _checkedMenu && sender == _normalButton)
                {
                    Model.MultiViewClick();
                }
                else if (sender == _checkedMenu && sender == _fmxButton)
                {
                    Model.FMXViewClick();
                }
                // The configuration toggle is not in this group, so checking a menu toggle leaves
                // it as it is.
                foreach (RadioButton button in new RadioButton[] { _searchButton, _normalButton, _fmxButton, _exportButton, _importButton })
                {
                    if (button != _checkedMenu && button.IsChecked == true)
                    {
                        button.IsChecked = false;
                    }
                }
            }));
        }

        /// <summary>
        /// Holds the sender of the most recent OnMenuChecked call.
        /// </summary>
        private object _checkedMenu;

        /// <summary>
        /// Shows each screen while its toggle is on; the configuration screen covers the others.
        /// </summary>
        private void OnScreenToggled(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns while the configuration view field is unset, which lets this method be
                // called before the named views exist.
                if (_configurationView == null) return;

                // Only a true IsChecked counts; false and null both hide the configuration screen.
                bool config = configButton.IsChecked == true;
                _configurationView.Visibility = config ? Visibility.Visible : Visibility.Collapsed;
                _patientSearchView.Visibility = !config && _searchButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                // The multi and FMX toggles share one image view, so the view stays visible while
                // either of them is on.
                _imageView.Visibility = !config && (_normalButton.IsChecked == true || _fmxButton.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                _exportView.Visibility = !config && _exportButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                _importView.Visibility = !config && _importButton.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                // The keyboard button follows the common configuration setting, read again on
                // every call.
                keyboardButton.Visibility = CommonConfig.Handle.UseScreenKeyboardButton ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        #endregion
    }
}
