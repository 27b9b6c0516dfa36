/*
 * Holds the brush and thickness palettes shown in the panel and the current choice of each.
 * Picking an item through SelectedBrushItem or SelectedThicknessItem stores it through ObjectBrush
 * or ObjectThickness, which notify both property names, and then raises SelectedBrushChanged or
 * SelectedThicknessChanged for listeners to apply it. Setting ObjectBrush or ObjectThickness
 * directly only updates what is shown and raises neither event. Dispose drops the handlers of the
 * two selection events.
 */
namespace Ray.Aproject.ImageViewModule.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Media;
    using Ray.Aproject.LogModule;

    /// <summary>
    /// Raised when the user picks another brush or thickness in the object configuration panel.
    /// </summary>
    public delegate void SelectedChangedEventHandler();

    /// <summary>
    /// Object configuration panel: the brush colour and line thickness given to new overlays
    /// (and, through the main window, to the selected overlay).
    /// </summary>
    public class ObjectConfigurationViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Fields
        /// <summary>
        /// Current brush; it starts as the Yellow palette entry.
        /// </summary>
        protected Brush _objectBrush;
        /// <summary>
        /// Current thickness; it starts at 2, one of the palette values.
        /// </summary>
        protected double _objectThickness;
        /// <summary>
        /// Six solid colour brushes offered in the panel.
        /// </summary>
        protected List<Brush> _brushItems;
        protected List<double> _thicknessItems;
        #endregion

        #region Events
        /// <summary>
        /// Raised only by the SelectedBrushItem setter, after the brush is stored and notified.
        /// </summary>
        public event SelectedChangedEventHandler SelectedBrushChanged;
        /// <summary>
        /// Raised only by the SelectedThicknessItem setter, after the thickness is stored and
        /// notified.
        /// </summary>
        public event SelectedChangedEventHandler SelectedThicknessChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructor
        public ObjectConfigurationViewModel()
        {
            try
            {
                _brushItems = new List<Brush>();
                _brushItems.Add(Brushes.Red);
                _brushItems.Add(Brushes.Orange);
                _brushItems.Add(Brushes.Yellow);
                _brushItems.Add(Brushes.Lime);
                _brushItems.Add(Brushes.DeepSkyBlue);
                _brushItems.Add(Brushes.White);

                _thicknessItems = new List<double>() { 1, 2, 3, 4, 5 };

                // Both start values are palette entries, so the selected items are found from the
                // start.
                _objectBrush = Brushes.Yellow;
                _objectThickness = 2;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Brush for overlays. Setting it only shows it (SelectedBrushItem raises the event).
        /// </summary>
        public Brush ObjectBrush
        {
            get { return _objectBrush; }
            set
            {
                _objectBrush = value;
                NotifyPropertyChanged("ObjectBrush");
                // SelectedBrushItem is worked out from _objectBrush, so its change is announced as
                // well.
                NotifyPropertyChanged("SelectedBrushItem");
            }
        }

        /// <summary>
        /// Line thickness for overlays.
        /// </summary>
        public double ObjectThickness
        {
            get { return _objectThickness; }
            set
            {
                _objectThickness = value;
                NotifyPropertyChanged("ObjectThickness");
                // SelectedThicknessItem reads the same field, so it is notified with
                // ObjectThickness.
                NotifyPropertyChanged("SelectedThicknessItem");
            }
        }

        public List<Brush> BrushItems
        {
            get { return _brushItems; }
        }

        public List<double> ThicknessItems
        {
            get { return _thicknessItems; }
        }

        /// <summary>
        /// The palette brush of the current colour; picking one sets ObjectBrush and raises
        /// SelectedBrushChanged.
        /// </summary>
        public Brush SelectedBrushItem
        {
            get
            {
                // Brushes are matched by colour rather than by reference, so a brush of equal
                // colour from elsewhere selects its palette entry. A brush that is not solid, or
                // whose colour is not in the palette, gives null. The cast holds because every
                // palette item is a solid colour brush.
                SolidColorBrush current = _objectBrush as SolidColorBrush;
                if (current != null)
                {
                    foreach (Brush item in _brushItems)
                    {
                        if (((SolidColorBrush)item).Color == current.Color)
                        {
                            return item;
                        }
                    }
                }
                return null;
            }
            set
            {
                try
                {
                    // A null selection leaves the brush unchanged and raises no event.
                    if (value == null)
                    {
                        return;
                    }

                    // Going through the property raises PropertyChanged for both names before
                    // SelectedBrushChanged.
                    ObjectBrush = value;
                    if (SelectedBrushChanged != null)
                    {
                        SelectedBrushChanged();
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// The thickness picked in the panel; picking one sets ObjectThickness and raises
        /// SelectedThicknessChanged.
        /// </summary>
        public double SelectedThicknessItem
        {
            get { return _objectThickness; }
            set
            {
                try
                {
                    // Any value is accepted, including one that is not in ThicknessItems.
                    ObjectThickness = value;
                    if (SelectedThicknessChanged != null)
                    {
                        SelectedThicknessChanged();
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(ex);
                }
            }
        }
        #endregion

        #region Methods
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
            // Only the two selection events are cleared; PropertyChanged subscribers stay
            // attached.
            SelectedBrushChanged = null;
            SelectedThicknessChanged = null;
        }
        #endregion
    }
}
