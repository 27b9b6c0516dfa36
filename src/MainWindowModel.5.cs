/*
 * Handles the main window's UI events: switching between the multi view and the FMX view, adding
 * patients to a size-limited thumbnail strip on acquisition or open, and exporting, modifying,
 * deleting and closing patients. It also forwards image-toolbar and object-configuration commands
 * to the current view container. The handlers share _openPatientList, kept in most-recently-used
 * order: each admission removes the patient and then appends it, and when the strip already holds
 * ViewerThumbnailPatientCount patients, the entry at index 0 is closed first. View switches save
 * the view being left, reload the view being entered, then reapply the mouse action, brush and
 * thickness. Handler bodies sit in try/catch blocks that log exceptions through LogWriter instead
 * of passing them to the caller.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Ray.Aproject.ConfigModule;
using Ray.Aproject.DataStructureModule.Users;
using Ray.Aproject.DicomAdaptorModule.Data;
using Ray.Aproject.ExportViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels;
using Ray.Aproject.ImageViewModule.ViewModels.MouseAction;
using Ray.Aproject.ImageViewModule.ViewModels.ThumbnailViewModel;
using Ray.Aproject.LogModule;
using Ray.Aproject.PatientViewModule;
using Ray.Aproject.PatientViewModule.ViewModels;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.WebServiceAdaptorModule;

#endregion

namespace Ray.Aproject.SmartDent
{
	internal partial class MainWindowModel : INotifyPropertyChanged
	{
		#region Event Hanlder

		#region MultiView
		/// <summary>
		/// Calls this instance when [MultiView click].
		/// </summary>
		public void MultiViewClick()
		{
			try
			{
				_mainWindow.ImageToolbarView.Visibility = Visibility.Visible;

                // When the favorite tool set is on and the current mouse action is not among the
                // selected favorites, the action falls back to WindowLevel in both the field and
                // the toolbar. For example, with favorites {Zoom} and a current Calibration
                // action, both become WindowLevel before the action is reapplied below.
                if (CommonConfig.Handle.IsUseFavorite && !CommonConfig.Handle.SelectedFavoriteList.Contains(MouseActionFactory.ConverterMouseActionTypeToActionType(_currentMouseAction)))
                {
                    _currentMouseAction = MouseActionType.WindowLevel;
                    _imageToolbarViewModel.MouseType = _currentMouseAction;
                }

				_mainWindow.ImageToolbarView.IsUseFavoriteTool = CommonConfig.Handle.IsUseFavorite;

				// When _isFMXButton is set, FMX edits are saved before the multi view reloads, so
				// the reload follows the FMX save.
				if (_isFMXButton)
				{
					_fmxViewModel.Save();
					_multiViewModel.Reload();
				}

				IsFMXViewMode = false;

				// This persisted flag is read by OpenPatientEvent to decide which view button to
				// check when a patient is opened.
				CommonConfig.Handle.IsFMXViewLastCheck = false;

				// The selection handler for the multi view's selected image runs before
				// ImageToolbarViewModelButtonEvent, which applies the stored action to
				// _currentViewContainer.
				MultiView_SelectedViewEvent(_multiViewModel.SelectedImageViewModel);

				ImageToolbarViewModelButtonEvent(_currentMouseAction);

				// ImageToolbarViewModelButtonEvent sets IsImplantViewMode from the action type;
				// afterwards the _isImplantViewMode field is checked here and, if true, the
				// property is set to true again.
				if (_isImplantViewMode)
				{
					IsImplantViewMode = true;
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		#endregion MultiView

		#region FMXView
		/// <summary>
		/// Calls this instance when [FMXView click].
		/// </summary>
		public void FMXViewClick()
		{
			try
			{
				// The image toolbar is hidden in FMX mode, and the multi view is saved before the
				// FMX content is prepared.
				_mainWindow.ImageToolbarView.Visibility = Visibility.Collapsed;

                _multiViewModel.Save();

				// Reload is called directly only when the toolbar already shows the strip's
				// current patient; otherwise the toolbar selection is moved to that patient
				// instead of reloading.
				if (_viewToolbarViewModel.SelectedPatient == _patientsThumbnailViewModel.CurrentPatient)
				{
					_fmxViewModel.Reload();
				}
				else
				{
                    _viewToolbarViewModel.SelectedPatient = _patientsThumbnailViewModel.CurrentPatient;
				}

				IsFMXViewMode = true;

				CommonConfig.Handle.IsFMXViewLastCheck = true;

				FMXView_SelectedViewEvent(_fmxViewModel.SelectedImageViewModel);

				// The configured brush and thickness are pushed to the container after the FMX
				// selection event; each call does nothing while _currentViewContainer is null.
				ObjectConfiguration_SelectedBrushChanged();
				ObjectConfiguration_SelectedThicknessChanged();

				// _currentMouseAction is not changed here, so a later MultiViewClick reapplies the
				// action that was active before FMX forced WindowLevel.
				IsImplantViewMode = false;

				_fmxViewModel.SetMouseAction(MouseActionType.WindowLevel);
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion FMXView

		#region User Setting

		protected void InitializeUser()
		{
			try
			{
				var userType = UserType.Dentist;
				var hospitalCode = string.Empty;

				// Both branches end with a Dentist user and an empty hospital code; IsUseAccount
				// only decides whether the manage button is hidden (account mode) or shown.
				if (CustomConfig.Handle.IsUseAccount)
				{
					ManageButtonVisibility = Visibility.Collapsed;
				}
				else
				{
					userType = UserType.Dentist;
					hospitalCode = string.Empty;
					ManageButtonVisibility = Visibility.Visible;
				}

				// If CreateUser throws, _user keeps its previous value and the exception is
				// logged.
				_user = UserFactory.CreateUser(userType, hospitalCode);
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion User Setting
		
		#region Image View Control

		#region Patient Thumbnail Controls

		/// <summary>
		/// Acquisitions the FMX event.
		/// </summary>
		/// <param name="patient">The patient.</param>
		/// <param name="seriesID">The series ID.</param>
		protected void AcquisitionFMXEvent(Patient patient, string seriesID, bool isRIOScanCall)
		{
			try
			{
				if (null != _patientsThumbnailViewModel)
				{
					// Evicts the least recently used patient: when the strip holds
					// ViewerThumbnailPatientCount or more, the patient at index 0 of
					// _openPatientList is closed before the insert. For example, with a limit of 4
					// and A, B, C, D open, A is closed and the new patient is then inserted.
					if (_patientsThumbnailViewModel.PatientsCount >= CommonConfig.Handle.ViewerThumbnailPatientCount && null != _patientsThumbnailViewModel)
					{
						if (_openPatientList.Count > 0)
						{
							_patientsThumbnailViewModel.ClosePatient(_openPatientList[0]);
						}
					}

					_patientsThumbnailViewModel.InsertPatient(patient, true);

					if (null != _mainWindow)
					{
						_mainWindow.ImageViewButton.IsEnabled = true;
						_mainWindow.ImageViewButton.IsEnabled = true;

						// Both view buttons become usable once a patient is in the strip, and FMX
						// is checked because the acquisition below runs in FMX mode.
						_mainWindow.FMXViewButton.IsEnabled = true;
						_mainWindow.FMXViewButton.IsChecked = true;
					}

					if (null != _viewToolbarViewModel && null != _patientsThumbnailViewModel.CurrentPatient)
					{
						// A patient already in the toolbar list is not added again; the acquisition
						// below runs for the toolbar's selected patient.
						if (!_viewToolbarViewModel.Patients.Contains(_patientsThumbnailViewModel.CurrentPatient))
						{
							_viewToolbarViewModel.Patients.Add(_patientsThumbnailViewModel.CurrentPatient);
						}

						_viewToolbarViewModel.SelectedPatient = _patientsThumbnailViewModel.CurrentPatient;

						// FMX mode, brush, thickness and the WindowLevel action are all set before
						// AcquisitionFMX starts, so the acquisition begins with a reset tool
						// state.
						IsFMXViewMode = true;

						ObjectConfiguration_SelectedBrushChanged();
						ObjectConfiguration_SelectedThicknessChanged();

						ImageToolbarViewModelButtonEvent(MouseActionType.WindowLevel);

						_viewToolbarViewModel.AcquisitionFMX(seriesID, isRIOScanCall);
					}

					// Removing and then appending keeps one entry per patient at the end of the
					// list; for example, [A, B, C] admitting B gives [A, C, B].
					if (_openPatientList.Contains(patient))
					{
						_openPatientList.Remove(patient);
					}

					_openPatientList.Add(patient);
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Acquisitions the camera event.
		/// </summary>
		/// <param name="patient">The patient.</param>
		/// <param name="seriesID">The series ID.</param>
		protected void AcquisitionCameraEvent(Patient patient, string seriesID)
		{
			try
			{
				if (null != _patientsThumbnailViewModel)
				{
					if (_patientsThumbnailViewModel.PatientsCount >= CommonConfig.Handle.ViewerThumbnailPatientCount && null != _patientsThumbnailViewModel)
					{
						if (_openPatientList.Count > 0)
						{
							_patientsThumbnailViewModel.ClosePatient(_openPatientList[0]);
                            // Unlike the FMX acquisition path, after the eviction the FMX model's
                            // selection is moved to whatever the strip now reports as current.
                            _fmxViewModel.SelectedPatient = _patientsThumbnailViewModel.CurrentPatient;
						}
					}

					_patientsThumbnailViewModel.InsertPatient(patient, true);

					if (null != _mainWindow)
					{
                        _mainWindow.ImageViewButton.IsEnabled = true;
						_mainWindow.ImageViewButton.IsEnabled = true;

						_mainWindow.FMXViewButton.IsEnabled = true;
						_mainWindow.FMXViewButton.IsChecked = true;
					}

					if (null != _viewToolbarViewModel && null != _patientsThumbnailViewModel.CurrentPatient)
					{
						if (!_viewToolbarViewModel.Patients.Contains(_patientsThumbnailViewModel.CurrentPatient))
						{
							_viewToolbarViewModel.Patients.Add(_patientsThumbnailViewModel.CurrentPatient);
						}

						_viewToolbarViewModel.SelectedPatient = _patientsThumbnailViewModel.CurrentPatient;

						IsFMXViewMode = true;

						ObjectConfiguration_SelectedBrushChanged();
						ObjectConfiguration_SelectedThicknessChanged();

						ImageToolbarViewModelButtonEvent(MouseActionType.WindowLevel);

						// Follows the same sequence as AcquisitionFMXEvent but ends in
						// AcquisitionCamera, which takes no RIO flag.
						_viewToolbarViewModel.AcquisitionCamera(seriesID);
					}

					if (_openPatientList.Contains(patient))
					{
						_openPatientList.Remove(patient);
					}

					_openPatientList.Add(patient);
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Opens the patient event.
		/// </summary>
		/// <param name="patient">The patient.</param>

		protected void OpenPatientEvent(Patient patient)
		{
			try
			{
				if (null != _patientsThumbnailViewModel)
				{
					// An already open patient is closed and dropped from the list first, and this
					// happens before the capacity check, so that check sees the count after the
					// close.
					if (_openPatientList.Contains(patient))
					{
						_openPatientList.Remove(patient);
						_patientsThumbnailViewModel.ClosePatient(patient);
					}

					if (_patientsThumbnailViewModel.PatientsCount >= CommonConfig.Handle.ViewerThumbnailPatientCount && null != _patientsThumbnailViewModel)
					{
						if (_openPatientList.Count > 0)
						{
							_patientsThumbnailViewModel.ClosePatient(_openPatientList[0]);
						}
					}

					// InsertPatient is given false here, while both acquisition handlers pass
					// true.
					_patientsThumbnailViewModel.InsertPatient(patient, false);

					if (null != _mainWindow)
					{
						_mainWindow.ImageViewButton.IsEnabled = true;
						_mainWindow.FMXViewButton.IsChecked = false;

						_mainWindow.FMXViewButton.IsEnabled = true;

						// The view button is checked according to the view the user last chose; the
						// check switches to that view, and FMX, unchecked above, shows the opened
						// patient even when it was already shown.
						if (CommonConfig.Handle.IsFMXViewLastCheck)
						{
							_mainWindow.FMXViewButton.IsChecked = true;
						}
						else
						{
							_mainWindow.ImageViewButton.IsChecked = true;
						}
					}

					if (null != _viewToolbarViewModel && null != patient)
					{
						// GetPatient looks up the strip's view model for this patient; if none is
						// found, neither the toolbar list nor _openPatientList changes.
						var targetPatient = this._patientsThumbnailViewModel.GetPatient(patient);

						if (targetPatient != null && false == _viewToolbarViewModel.Patients.Contains(targetPatient))
						{
							// In this handler the patient is appended to _openPatientList only
							// when its view model was found and was not yet in the toolbar list.
							_openPatientList.Add(patient);
							_viewToolbarViewModel.Patients.Add(targetPatient);
						}
					}
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Exports the patient event.
		/// </summary>
		/// <param name="patient">The patient.</param>
		protected void ExportPatientEvent(Patient patient)
		{
			// The web-service handle is taken before the try block and is used for the per-series
			// reject lookup.
			var webService = DataConnector.Handle;

			try
			{
				if (null != patient && null != _exportViewViewerModel)
				{
					// The patient is filled in by ref; each study and series below is then filled
					// in and written back through the indexers, so later reads see the filled
					// objects.
					AdaptorDataFactory.SearchPatientInformation(ref patient, -1);

					bool isReceipt = false;

					int studyCount = patient.Count;
					int seriesCount = 0;
					int successCount = 0;

					for (int i = 0; i < studyCount; i++)
					{
						Study study = patient[i];

						AdaptorDataFactory.SearchStudyInformationForStandAlone(ref study);

						patient[i] = study;
						seriesCount = patient[i].Count;

						for (int j = 0; j < seriesCount; j++)
						{
							Series series = patient[i][j];

							AdaptorDataFactory.SearchSeriesInformation(ref series);

							patient[i][j] = series;
							// isReceipt is reset for each series because it is passed by ref; if
							// the call left it unchanged, a previous series' true would otherwise
							// carry over.
							isReceipt = false;

							webService.SearchMWLRejectInfo(series.StudyIndex, ref isReceipt);

							// A series counts only when it is not rejected and has at least one
							// entry. A series already in the export list is not added again but
							// still counts. For example, two studies with three series each, one
							// rejected and one empty, give successCount 4.
							if (false == isReceipt && 0 < series.Count)
							{
								if (false == _exportViewViewerModel.ExportSeriesList.Contains(series))
								{
									_exportViewViewerModel.AddSeries(series);
								}

								successCount++;
							}
						}
					}

					// On success the export view is enabled and selected, and the three property
					// notifications make the export bindings re-read their state.
					if (0 < successCount)
					{
						UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("MSG_Export_Add_Patient_Study"), StringResource.Handle.FindResource("Common_Information"), MessageBoxButton.OK, null);

						_mainWindow.ExportViewButton.IsEnabled = true;
						_mainWindow.ExportViewButton.IsChecked = true;

						_exportViewViewerModel.NotifyPropertyChanged("IsPanoCephOnly");
						_exportViewViewerModel.NotifyPropertyChanged("IsEnableRemoveAll");
						_exportViewViewerModel.NotifyPropertyChanged("IsEnableExport");
					}
					else
					{
						UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("MSG_Cannot_Find_Patient_Study"), StringResource.Handle.FindResource("Common_Information"), MessageBoxButton.OK, null);
					}
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
			finally
			{
				// This only clears the local reference; DataConnector.Handle itself is untouched.
				webService = null;
			}
		}

		/// <summary>
		/// Exports the index of the button enable by.
		/// </summary>
		/// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
		protected void ExportButtonEnable(bool isEnabled)
		{
			try
			{
				// Export is enabled and checked together, and the search button always takes the
				// opposite checked state.
				_mainWindow.ExportViewButton.IsEnabled = isEnabled;
				_mainWindow.ExportViewButton.IsChecked = isEnabled;
				_mainWindow.SearchViewButton.IsChecked = !isEnabled;
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Modifies the patient event.
		/// </summary>
		/// <param name="patient">The patient.</param>
		protected void ModifyPatientEvent(Patient patient)
		{
			try
			{
				// A null patient returns before any view model is touched.
				if (null == patient)
				{
					return;
				}

				try
				{
					if (null != _patientsThumbnailViewModel)
					{
						_patientsThumbnailViewModel.ModifyPatient(patient);
					}

					if (null != _multiViewModel)
					{
						_multiViewModel.ModifyPatient(patient);
					}

					if (null != _exportViewViewerModel)
					{
						_exportViewViewerModel.RefreshPatientName(patient);
					}

					if (null != _viewToolbarViewModel && null != _patientsThumbnailViewModel)
					{
                        // Assigning null and then the current patient forces a change even when
                        // the same patient stays selected, so a setter that ignores an unchanged
                        // value still reacts to the modified data.
                        _viewToolbarViewModel.SelectedPatient = null;
                        _viewToolbarViewModel.SelectedPatient = _patientsThumbnailViewModel.CurrentPatient;
					}
				}
				catch (Exception exception)
				{
					LogWriter.WriteException(exception);
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Deletes the patient event.
		/// </summary>
		/// <param name="patient">The patient.</param>
		protected void DeletePatientEvent(Patient patient)
		{
			try
			{
				if (null != this._patientsThumbnailViewModel && null != patient)
				{
					// Dispatcher.Invoke runs the close synchronously on the UI thread, so this
					// handler can be raised from another thread and returns only after the close
					// has finished.
					Application.Current.Dispatcher.Invoke(new Action(() => { this._patientsThumbnailViewModel.ClosePatient(patient); }));
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion Patient Thumbnail Controls

		#region View Contents Controls

		/// <summary>
		/// Closes the patient event.
		/// </summary>
		/// <param name="patientViewModel">The patient view model.</param>
		protected void ClosePatientEvent(PatientThumbnailViewModel patientViewModel)
		{
			try
			{
				if (null != _patientsThumbnailViewModel)
				{
					if (null != _viewToolbarViewModel)
					{
						// Removes the closing view model from the toolbar list, its images from
						// both views and its patient from _openPatientList, then disposes it.
						if (_viewToolbarViewModel.Patients.Contains(patientViewModel))
						{
							_viewToolbarViewModel.Patients.Remove(patientViewModel);
						}

						// In FMX mode the toolbar selection is moved to the strip's current
						// patient once the closed one has left the list.
						if (_isFMXViewMode)
						{
							_viewToolbarViewModel.SelectedPatient = _patientsThumbnailViewModel.CurrentPatient;
						}
					}

					if (null != _multiViewModel)
					{
						_multiViewModel.RemovePatientImage(patientViewModel.TargetPatient);
					}

					if (null != _fmxViewModel)
					{
						_fmxViewModel.RemovePatientImage(patientViewModel.TargetPatient);
					}

					// When no patient remains, the image and FMX buttons are disabled, the search
					// view is checked and the image toolbar's IsBedded is set.
					if (null != _patientsThumbnailViewModel && 0 == _patientsThumbnailViewModel.PatientsCount)
					{
						if (null != _mainWindow)
						{
							_mainWindow.ImageViewButton.IsEnabled = false;

							_mainWindow.FMXViewButton.IsEnabled = false;
							_mainWindow.SearchViewButton.IsChecked = true;
						}

						if (null != _imageToolbarViewModel)
						{
							_imageToolbarViewModel.IsBedded = true;
						}
					}

					if (null != patientViewModel.TargetPatient)
					{
						if (_openPatientList.Contains(patientViewModel.TargetPatient))
						{
							_openPatientList.Remove(patientViewModel.TargetPatient);
						}
					}
				}

				// Dispose runs even when _patientsThumbnailViewModel is null; a null argument ends
				// in an exception that is caught and logged.
				patientViewModel.Dispose();
				patientViewModel = null;
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Adds the new study.
		/// </summary>
		/// <param name="patientIndex">Index of the patient.</param>
		/// <param name="studyIndex">Index of the study.</param>
		protected void AddNewStudy(long patientIndex, long studyIndex)
		{
			try
			{
				// Both indices must be non-negative. The (int) casts run unchecked, so a value
				// above int.MaxValue wraps instead of throwing.
				if (null != _patientsThumbnailViewModel && -1 < patientIndex && -1 < studyIndex)
				{
					_mainWindow.Dispatcher.Invoke(new Action(() =>
					{
						Study targetStudy = _patientsThumbnailViewModel.AddNewStudy((int)patientIndex, (int)studyIndex);

						// FMX reloads only when FMX mode is on and the toolbar's selected patient
						// owns the new study. For example, a study added for patient 12 while
						// patient 7 is selected only updates the strip.
						if (null != targetStudy && true == _isFMXViewMode && null != _viewToolbarViewModel.SelectedPatient && null != _viewToolbarViewModel.SelectedPatient.TargetPatient && _viewToolbarViewModel.SelectedPatient.TargetPatient.PatientIndex == patientIndex)
						{
							_fmxViewModel.Reload(targetStudy);
							_patientsThumbnailViewModel.CurrentPatient.LoadSeries(true, true);
						}
					}));
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion View Contents Controls

		#region Load Patient

		/// <summary>
		/// Patients the load completed.
		/// </summary>
		/// <param name="patientViewModel">The patient view model.</param>
		protected void PatientLoadCompleted(PatientThumbnailViewModel patientViewModel)
		{
			if (null != _mainWindow)
			{
				try
				{
					_mainWindow.Dispatcher.Invoke(new Action(() =>
					{
						try
						{
							// The first dispatch reselects the strip's current patient at its
							// current thumbnail's series and instance; it does nothing if any link
							// in that chain is null.
							if (null != _patientsThumbnailViewModel && null != _patientsThumbnailViewModel.CurrentPatient && null != _patientsThumbnailViewModel.CurrentPatient.CurrentThumbnail)
							{
							    _patientsThumbnailViewModel.SelectedPatient(_patientsThumbnailViewModel.CurrentPatient.TargetPatient, _patientsThumbnailViewModel.CurrentPatient.CurrentThumbnail.TargetSeries, _patientsThumbnailViewModel.CurrentPatient.CurrentThumbnail.TargetInstance);
							}
						}
						catch (Exception exception)
						{
							LogWriter.WriteException(exception);
						}
					}));

					// This condition is read on the calling thread, outside the dispatcher, and
					// only compares the loaded view model with the toolbar selection.
					if (_isFMXViewMode && _viewToolbarViewModel.SelectedPatient == patientViewModel)
					{
						_mainWindow.Dispatcher.Invoke(new Action(() =>
						{
							try
							{
								// Clearing and then reassigning the FMX selection forces it to
								// take the freshly loaded current patient even when the reference
								// is unchanged.
								_fmxViewModel.SelectedPatient = null;
								_fmxViewModel.SelectedPatient = _patientsThumbnailViewModel.CurrentPatient;
							}
							catch (Exception exception)
							{
								LogWriter.WriteException(exception);
							}
						}));
					}
				}
				catch (Exception exception)
				{
					LogWriter.WriteException(exception);
				}
			}
		}
		#endregion Load Patient

		#endregion Image View Control

		#region Image Control(RIO call xxxx)

		protected void IsReloadingPatient(bool isLoading)
		{
			try
			{
				// The reloading state is passed straight to IsWebServiceUpLoading; there is no
				// other effect.
				IsWebServiceUpLoading = isLoading;
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion Image Control(RIO call xxx)

		#region ImageToolbar user controller's event handle

		/// <summary>
		/// Image Toolbar的Rotate按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_RotateImage()
		{
			try
			{
				// This handler and each toolbar handler below forward to _currentViewContainer
				// only when both it and _mainWindow are set; otherwise the click does nothing.
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.Rotate();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的上下翻转按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_VerticalFlipImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.VerticalFlip();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的左右翻转按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_HorizontalFlipImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.HorizontalFlip();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的纵向适应按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_VerticalFitonImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.VerticalFiton();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的横向适应按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_HorizontalFitonImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.HorizontalFiton();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的图像初始化按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_InitializeImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.InitializeImage();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的伪彩按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_ColormappingImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.ColorMapping();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的图像反色按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_InvertImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.Invert();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的中值滤波按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_MedianImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.Median();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的图像边缘增强按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_SharpenImage()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.Sharpen();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的图像处理初始化(清除)按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_InitializeProcess()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.InitializeProcess();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的图像长度测量初始化（清除）按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_InitializeMeasure()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					// This is the only toolbar command here that passes an argument, true, to the
					// container.
					_currentViewContainer.InitializeMeasure(true);
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的图像注释初始化（清除）按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_InitializeAnnotation()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.InitializeAnnotation();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的图像测量删除按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_DeleteMeasure()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.DeleteMeasure();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Image Toolbar的图像注释删除按钮的事件处理器响应函数。
		/// </summary>
		protected void ImageToolbar_DeleteAnnotation()
		{
			try
			{
				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.DeleteAnnotation();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		private void ImageTollbar_DeleteKeyDownAnnotation(object sender, KeyEventArgs e)
		{
			try
			{
				// Only the Delete key acts; all other keys pass through untouched.
				if (e.Key == Key.Delete)
				{
					if (null != _currentViewContainer && null != _mainWindow)
					{
						_currentViewContainer.DeleteKeyDownAnnotation();
					}
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion ImageToolbar user controller's event handle

		#region ImagetoolbarViewModel Button's Event

		/// <summary>
		/// IMage Toolbar的按钮被按下后的处理器。
		/// </summary>
		/// <param name="actionType">鼠标动作类型。</param>
		protected void ImageToolbarViewModelButtonEvent(MouseActionType actionType)
		{
			try
			{
				// PolygonAdd turns implant mode on. The custom implant is used only when no stock
				// implant is selected, the Etc option is checked and a custom implant exists;
				// otherwise SelectedImplant is used, which may be null.
				if (MouseActionType.PolygonAdd == actionType)
				{
					IsImplantViewMode = true;

					if (_implantSelectingViewModel.SelectedImplant == null && _implantSelectingViewModel.IsCheckedEtc && _implantSelectingViewModel.SelectedCustomImplant != null)
					{
						_currentViewContainer.SelectedImplant = _implantSelectingViewModel.SelectedCustomImplant;
					}
					else
					{
						_currentViewContainer.SelectedImplant = _implantSelectingViewModel.SelectedImplant;
					}
				}
				else
				{
					IsImplantViewMode = false;

					_currentViewContainer.SelectedImplant = null;
				}

				NotifyPropertyChanged("IsFoldingButtonChecked");

				// The stored action is the one MultiViewClick checks against the favorites and
				// reapplies after a view switch.
				_currentMouseAction = actionType;

				if (null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.SetMouseAction(actionType);
				}

				if (null != _imageToolbarViewModel)
				{
					_imageToolbarViewModel.MouseType = actionType;
				}

				// Calibration mode follows the multi view's own mouse action, not the actionType
				// argument.
				if (null != _multiViewModel.MouseAction)
				{
					_viewToolbarViewModel.IsCalibrationMode = _multiViewModel.MouseAction.MouseActionType == MouseActionType.Calibration;
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion ImagetoolbarViewModel Button's Event

		#region ObjectConfiguration Toolbar Event

		/// <summary>
		/// Object Configuration的按钮被按下后的处理。
		/// </summary>
		/// <param name="isShow">Object Configuration的显示标识。</param>
		protected void ObjectConfigurationView_VisibleSet(bool isShow)
		{
			try
			{
				_mainWindow.ObjectConfigurationView.Visibility = isShow ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

				if (true == isShow)
				{
					// A fixed margin is applied each time the view is shown; hiding leaves the
					// margin as it was.
					_mainWindow.ObjectConfigurationView.Margin = new Thickness(42, 580, 0, 0);
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Object Configuration的按钮被按下后的处理。
		/// </summary>
		protected void ObjectConfiguration_SelectedBrushChanged()
		{
			try
			{
				if (null != _objectConfigurationViewModel && null != _currentViewContainer && null != _mainWindow)
				{
					// Called after view switches and acquisitions, so a newly selected container
					// picks up the configured brush.
					_currentViewContainer.SelectedBrushChanged(_objectConfigurationViewModel.ObjectBrush);
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		/// <summary>
		/// Object Configuration的粗细按钮被选中后的处理。
		/// </summary>
		protected void ObjectConfiguration_SelectedThicknessChanged()
		{
			try
			{
				if (null != _objectConfigurationViewModel && null != _currentViewContainer && null != _mainWindow)
				{
					_currentViewContainer.SelectedThicknessChanged(_objectConfigurationViewModel.ObjectThickness);
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion ObjectConfiguration Toolbar Event

		#region ViewToolbar's Event Handle

		/// <summary>
		/// ViewToolbar 关于病人选择按钮的事件处理。
		/// </summary>
		protected void ViewToolbar_PatientSelectionChanged(PatientThumbnailViewModel viewmodel)
		{
			try
			{
				if (null != _patientsThumbnailViewModel)
				{
					// The strip is told about the selection only when it differs from its current
					// patient.
					if (viewmodel != this._patientsThumbnailViewModel.CurrentPatient)
					{
						_patientsThumbnailViewModel.SelectedPatient(viewmodel);
					}

					// FMX receives the toolbar's selection even when it is null.
					this._fmxViewModel.SelectedPatient = viewmodel;

					if (null != viewmodel)
					{
						// Moves the selected patient to the end of _openPatientList, so it becomes
						// the last candidate for eviction.
						if (_openPatientList.Contains(viewmodel.TargetPatient))
						{
							_openPatientList.Remove(viewmodel.TargetPatient);
						}

						_openPatientList.Add(viewmodel.TargetPatient);
					}
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion ViewToolbar's Event Handle

		#region Image Toolbar Key Handle Event

		/// <summary>
		/// 处理滑鼠上滚.
		/// </summary>
		public void OlderSeries()
		{
			try
			{
				// Delegates to SetNextSeries with true; any exception is logged.
				this.SetNextSeries(true);
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}
		#endregion Image Toolbar Key Handle Event
		#endregion Event Hanlder
	}

}
