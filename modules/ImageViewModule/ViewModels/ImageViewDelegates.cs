/*
 * Declares the delegate types through which the image view containers, the view toolbar and the
 * image toolbar raise events to their listeners; each carries only the values its listener needs,
 * such as a view model, a series ID or a flag.
 */
using Ray.Aproject.ConfigModule;
using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;

namespace Ray.Aproject.ImageViewModule.ViewModels
{
    #region View containers (multi, FMX, full screen)
    public delegate void SelectedViewEventHandler(BaseImageViewModel viewmodel);
    public delegate void SelectedOverlayEventHandler(OverlayBase annotation);
    public delegate void FullScreenCallHandler();
    public delegate void CalibrationModeChangedEventHandler();
    public delegate void CalibraionCompleteEventHandler();
    public delegate void FMXViewRefreshed(bool isEmpty);
    #endregion

    #region View toolbar
    /// <summary>
    /// FullScreenViewModel raises these two with no arguments from its newer/older buttons, so the
    /// listener alone picks the series to show.
    /// </summary>
    public delegate void NewerSeriesHandler();
    public delegate void OlderSeriesHandler();
    public delegate void ViewLayoutChangedHandler(int viewType);
    public delegate void BeforeImageCallHandler(BaseImageViewModel imageviewmodel);
    public delegate void IsFMXViewModeChangedHandler(bool isFMXViewMode);
    public delegate void PatientSelectionChangedHandler(PatientThumbnailViewModel viewmodel);
    public delegate void FMXLayoutSelectionChangedHandler(FMXMode mode);
    public delegate void AcquisitionIOCallHandler(PatientThumbnailViewModel viewmodel, string seriesID, bool isRIOScanCall);
    public delegate void AcquisitionCameraCallHandler(PatientThumbnailViewModel viewmodel, string seriesID);
    public delegate void CalibrationEventHandler();
    public delegate void SaveEventHandler();
    public delegate void PrintEventHandler();
    public delegate void CompareEventHandler();
    #endregion

    #region Image toolbar
    public delegate void SelectedMouseActionsEventHandler(MouseActionType actionType);
    public delegate void ClickImageViewEventHandler();
    /// <summary>
    /// FullScreenViewModel copies isShow into IsObjectConfigurationVisible, after seeding that flag
    /// from the toolbar's measure or annotation check when the toolbar is assigned.
    /// </summary>
    public delegate void ObjectConfigurationViewEventHandler(bool isShow);
    public delegate void ClickPopupToolbarEventHandler(bool value);
    #endregion
}
