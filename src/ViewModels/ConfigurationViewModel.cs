/*
 * Backs a WPF configuration window. The constructor and IsVisibleChanged copy saved settings from
 * CommonConfig, and from the server when it can be reached, into bindable properties. The window
 * edits those properties, and SaveConfiguration writes them back, saves the config objects and
 * hides the view. Network settings take a separate path: ServerVerifyMethod checks the entered
 * server on a BackgroundWorker, and ServerApplyMethod stores the result and raises
 * ServerChagnedEvent. _view is null until OnWindowLoaded runs, so the members that reach the
 * password box or the favorite combo boxes need the window to be loaded first.
 */
using Microsoft.Win32;
using Ray.Aproject.ConfigModule;
using Ray.Aproject.LogModule;
using Ray.Aproject.ResourceModule;
using Ray.Aproject.SmartDent.Resources;
using Ray.Aproject.SmartDent.Views;
using Ray.Aproject.UtilityModule;
using Ray.Aproject.UtilityModule.ViewModels;
using Ray.Aproject.UtilityModule.Views;
using Ray.Aproject.WebServiceAdaptorModule;
using Ray.Aproject.WebServiceAdaptorModule.WebService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;


namespace Ray.Aproject.SmartDent.ViewModels
{
	public class ConfigurationViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Callback with no arguments that CloseView invokes after it hides the view, so the host
		/// can bring its own UI back.
		/// </summary>
		public delegate void UIBack();

		#region Fields

		/// <summary>
		/// Backing delegate for the explicit PropertyChanged event; NotifyPropertyChanged reads it
		/// and the add/remove accessors swap it atomically.
		/// </summary>
		private PropertyChangedEventHandler _propertyChanged;
		/// <summary>
		/// Handlers registered through UIRestore; CloseView invokes the combined delegate after the
		/// view is hidden.
		/// </summary>
		protected UIBack _uiBack;

		protected bool _isSearchButton;
		protected bool _isNormalButton;
		protected bool _isFMXButton;
		protected bool _isExportButton;
		protected bool _isImportButton;

		/// <summary>
		/// The hosted window, captured in OnWindowLoaded from the Loaded event source; it stays
		/// null until then, and the password, verify and favorite-manufacturer paths reach its
		/// controls through it.
		/// </summary>
		protected ConfigView _view;


		/// <summary>
		/// First institution record returned by the server search; SaveConfiguration copies its ID,
		/// email and phone into the edited record, so it stays null when no search succeeded.
		/// </summary>
		private InstitutionInformation _institution;
		private string _institutionName;
		private string _institutionDirector;
		private string _institutionLogoFilePath;
		/// <summary>
		/// Set by the InstitutionLogo setter and cleared after a save; only when it is true and the
		/// file exists does SaveConfiguration upload the logo.
		/// </summary>
		private bool _isLogofileChanged;
		/// <summary>
		/// Set by any of the three institution setters, even to an unchanged value;
		/// InitializeInstitution writes the fields directly, so loading does not set it.
		/// </summary>
		private bool _isInstitutionChanged;

		private List<string> _ciphersType;
		private string _ciphersType_SelectedItem;
		private List<UnitOfLengthType> _unitOfLengthType;
		private UnitOfLengthType _unitOfLengthType_SelectedItem;
		private List<ToothNumberingType> _toothNumberingType;
		private ToothNumberingType _toothNumberingType_SelectedItem;
		/// <summary>
		/// Maps each search type to its display text; the view selects by text, and
		/// SaveConfiguration maps the text back to the key by value lookup.
		/// </summary>
		private Dictionary<DefaultPatientSearchType, string> _defaultPatientSearchDictionary;
		private string _defaultSearchingType_SelectedItem;
		private Dictionary<IDSearchMatchingType, string> _idSearchMatchingDictionary;
		/// <summary>
		/// Converted to and from IDSearchMatchingType with a plain int cast, so it holds the enum's
		/// numeric value, not a position found by lookup.
		/// </summary>
		private int _idSearchMatching_SelectedIndex;

		private bool _isNormalKeyPad;

		private bool _isNormalDisplayType;
		private Dictionary<string, PATIENTNAMEFORMAT> _patientNameFormatList;
		private KeyValuePair<string, PATIENTNAMEFORMAT> _selectedPatientNameFormat;

		/// <summary>
		/// First volume the server search returned; it stays null when the server could not be
		/// reached, and LocalPath then reads as empty.
		/// </summary>
		private VolumeInformation _localVolume;
		private bool _isClientMode;
		private bool _networkVerify;
		private List<RayKeyValuePair<string, SERVICETYPE>> _serverServiceType;
		private RayKeyValuePair<string, SERVICETYPE> _selectedServerServiceType;
		private List<RayKeyValuePair<string, RIOVIEWTYPE>> _rioviewType;
		private RayKeyValuePair<string, RIOVIEWTYPE> _selectedRIOViewType;
		private string _serverIP;
		private string _userName;
		private bool _isenabled;
		/// <summary>
		/// Result of the stored-credential verify in the constructor; nothing else assigns it, and
		/// it decides whether the volume and institution lookups run.
		/// </summary>
		private bool _isServerConnectSucceed;
		/// <summary>
		/// At most one verify worker at a time; ServerVerifyMethod detaches and disposes the old
		/// one before starting a new one.
		/// </summary>
		private BackgroundWorker _serverBgWorker;

		private List<RayKeyValuePair<string, string>> _encodingType;
		private RayKeyValuePair<string, string> _encoding_SelectedItem;

		private bool _isSeriesThumbnailType;
		private bool _showRuler;
		private bool _showImagePosition;
		/// <summary>
		/// Non-null only while the wait dialog is open; ShowWaitDialog creates it and
		/// CloseWaitDialog closes it and nulls it.
		/// </summary>
		protected ShowWaitView _showWaitView;
		protected string _readyComment;

		private bool _useIOTwainDevice;
		private bool _useIOTwainVerticalFlip;
		private bool _useIOTwainHorizontalFlip;
		private List<string> _ioSensorTypeList;
		/// <summary>
		/// Index into _ioSensorTypeList, converted to IOSensorType with an int cast on save and on
		/// load.
		/// </summary>
		private int _ioSensorType_SelectedItem;
		private Dictionary<FMXViewMode, string> _ioFMXModeDic;
		private string _ioFMXMode_SelectedItem;
		/// <summary>
		/// Keys are scale factors and values are display labels; 1 is shown as the fit-to-window
		/// entry.
		/// </summary>
		private Dictionary<double, string> _ioImagePercentDic;
		private string _imageFiton_SelectedItem;

		private bool _usePanoCutting;

		private bool _useICTwainDevice;
		private List<int> _twainVersionlist;
		private int _twainVersionSelectitem;
		private bool _useICTwainVerticalFlip;
		private bool _useICTwainHorizontalFlip;
		private bool _isUsedIOCameraCaptureKey;
		private string _customCaptureKey;

		protected string _firstFavoriteManufacture;
		protected string _secondFavoriteManufacture;
		protected string _thirdFavoriteManufacture;
		/// <summary>
		/// Candidate list the three favorite picks are checked against on save; a pick that is not
		/// in it is not written.
		/// </summary>
		protected ObservableCollection<string> _manufactures;

		/// <summary>
		/// One color backs all five IsImplant* radio properties; each getter compares it with a
		/// single known color.
		/// </summary>
		protected Color _implantColor;

		private string _localAETitle;
		private ObservableCollection<DicomPrintInformation> _printSCPList;
		private DicomPrintInformation _selectedPrintSCP;

		private bool _isUseFavorite;
		/// <summary>
		/// Favorites marked IsSelected, kept as one ObservableCollection instance that
		/// RefreshCollection clears and refills.
		/// </summary>
		private ObservableCollection<FavoriteItem> _selectedCollection;
		/// <summary>
		/// Favorites not marked IsSelected; it is a plain List, so the two filtered views are
		/// re-notified by name after each rebuild.
		/// </summary>
		private List<FavoriteItem> _totalFavoriteCollection;

		private string _sqlitedbfilename;
		private string _sqlitebackupfilepath;

		/// <summary>
		/// Raised at the end of ServerApplyMethod so subscribers can react to new server settings.
		/// </summary>
		protected ServerChangedEventHandler _serverChangedEvent;

		private string _selectedLanguage;
		private string _selectedDateFormat;
		private bool _isUsedScreenKeyboardButton;
		/// <summary>
		/// Created on demand by the verify worker or InitializeNetwork; its ErrorMessage is shown
		/// when a verify fails.
		/// </summary>
		private ServerConnection _server;
		/// <summary>
		/// Written by the worker thread in DoWork and read on the UI thread in RunWorkerCompleted.
		/// </summary>
		private bool _resultServerVerify;

		#endregion

		#region Property

		/// <summary>
		/// 背景 View의 PropertyChanged 이벤트!
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			// Lock-free add: take a snapshot of the current delegate, build the combined one, and
			// store it only if the field still equals the snapshot; if another thread changed it
			// meanwhile, the loop retries with the new value.
			add
			{
				PropertyChangedEventHandler comparand, prior;
				do
				{
					comparand = _propertyChanged;
					prior = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, (PropertyChangedEventHandler)Delegate.Combine(comparand, value), comparand);
				}
				while (prior != comparand);
			}
			// Same compare-and-swap retry loop as add, using Delegate.Remove.
			remove
			{
				PropertyChangedEventHandler comparand, prior;
				do
				{
					comparand = _propertyChanged;
					prior = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, (PropertyChangedEventHandler)Delegate.Remove(comparand, value), comparand);
				}
				while (prior != comparand);
			}
		}

		/// <summary>
		/// 속성의 OnPropertyChanged Event가 발생하면 View의 Notify Event를 호출한다.
		/// </summary>
		/// <param name="info">PropertyChanged가 발생한 속성 명</param>
		private void NotifyPropertyChanged(String info)
		{
			// A handler that throws is logged and swallowed, so a failing binding never aborts the
			// setter that raised the notification.
			try
			{
				if (_propertyChanged != null)
				{
					this._propertyChanged(this, new PropertyChangedEventArgs(info));
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		public event UIBack UIRestore
		{
			add
			{
				_uiBack += value;
			}
			remove
			{
				_uiBack -= value;
			}
		}

		public bool IsSearchButton
		{
			get { return _isSearchButton; }
			set
			{
				_isSearchButton = value;
				NotifyPropertyChanged("IsSearchButton");
			}
		}

		public bool IsNormalButton
		{
			get { return _isNormalButton; }
			set
			{
				_isNormalButton = value;
				NotifyPropertyChanged("IsNormalButton");
			}
		}

		public bool IsFMXButton
		{
			get { return _isFMXButton; }
			set
			{
				_isFMXButton = value;
				NotifyPropertyChanged("IsFMXButton");
			}
		}

		public bool IsExportButton
		{
			get { return _isExportButton; }
			set
			{
				_isExportButton = value;
				NotifyPropertyChanged("IsExportButton");
			}
		}

		public bool IsImportButton
		{
			get { return _isImportButton; }
			set
			{
				_isImportButton = value;
				NotifyPropertyChanged("IsImportButton");
			}
		}

		public string InstitutionName
		{
			get { return _institutionName; }
			set
			{
				// Marks the institution dirty on every assignment, including a two-way binding
				// writing back the same text, which makes SaveConfiguration send an edit.
				_isInstitutionChanged = true;
				_institutionName = value;
				NotifyPropertyChanged("InstitutionName");
			}
		}

		public string InstitutionDirector
		{
			get { return _institutionDirector; }
			set
			{
				_isInstitutionChanged = true;
				_institutionDirector = value;
				NotifyPropertyChanged("InstitutionDirector");
			}
		}

		public string InstitutionLogo
		{
			get { return _institutionLogoFilePath; }
			set
			{
				_isInstitutionChanged = true;
				// A new logo path also marks the file for upload on the next save.
				_isLogofileChanged = true;
				_institutionLogoFilePath = value;
				NotifyPropertyChanged("InstitutionLogo");
			}
		}

		public List<string> CiphersType
		{
			get { return _ciphersType; }
		}

		public string CiphersType_SelectedItem
		{
			get { return _ciphersType_SelectedItem; }
			set
			{
				_ciphersType_SelectedItem = value;
				NotifyPropertyChanged("CiphersType_SelectedItem");
			}
		}

		public List<UnitOfLengthType> UnitOfLengthType
		{
			get { return _unitOfLengthType; }
		}

		public UnitOfLengthType UnitOfLengthType_SelectedItem
		{
			get { return _unitOfLengthType_SelectedItem; }
			set
			{
				_unitOfLengthType_SelectedItem = value;
				NotifyPropertyChanged("UnitOfLengthType_SelectedItem");
			}
		}

		public List<ToothNumberingType> ToothNumberingType
		{
			get { return _toothNumberingType; }
		}

		public ToothNumberingType ToothNumberingType_SelectedItem
		{
			get { return _toothNumberingType_SelectedItem; }
			set
			{ _toothNumberingType_SelectedItem = value;
				NotifyPropertyChanged("ToothNumberingType_SelectedItem");
			 }
		}

		public Dictionary<DefaultPatientSearchType, string> DefaultPatientSearchDictionary
		{
			get { return _defaultPatientSearchDictionary; }
			set { _defaultPatientSearchDictionary = value;
				NotifyPropertyChanged("DefaultPatientSearchingType");
			}
		}

		public string DefaultSearchingType_SelectedItem
		{
			get { return _defaultSearchingType_SelectedItem; }
			set
			{
				_defaultSearchingType_SelectedItem = value;
				NotifyPropertyChanged("DefaultSearchingType_SelectedItem");
			}
		}

		public Dictionary<IDSearchMatchingType, string> IDSearchMatchingDictionary
		{
			get { return _idSearchMatchingDictionary; }
			set
			{
				_idSearchMatchingDictionary = value;
				NotifyPropertyChanged("IDSearchMatchingDictionary");
			}
		}

		public int IDSearchMatching_SelectedIndex
		{
			get { return _idSearchMatching_SelectedIndex; }
			set
			{
				_idSearchMatching_SelectedIndex = value;
				NotifyPropertyChanged("IDSearchMatching_SelectedIndex");
			}
		}

		/// <summary>
		/// IsNormalKeyPad and IsNumberKeyPad are two views of one flag; each setter raises both
		/// names so a radio pair stays consistent.
		/// </summary>
		public bool IsNormalKeyPad
		{
			get { return _isNormalKeyPad; }
			set
			{
				_isNormalKeyPad = value;
				NotifyPropertyChanged("IsNormalKeyPad");
				NotifyPropertyChanged("IsNumberKeyPad");
			}
		}

		public bool IsNumberKeyPad
		{
			get { return !_isNormalKeyPad; }
			set
			{
				_isNormalKeyPad = !value;
				NotifyPropertyChanged("IsNormalKeyPad");
				NotifyPropertyChanged("IsNumberKeyPad");
			}
		}

		public bool IsNormalDisplayType
		{
			get { return _isNormalDisplayType; }
			set
			{
				_isNormalDisplayType = value;
				NotifyPropertyChanged("IsNormalDisplayType");
			}
		}

		/// <summary>
		/// Inverse view of _isNormalDisplayType; setting either property flips the shared field and
		/// notifies both.
		/// </summary>
		public bool IsUSADisplayType
		{
			get { return !_isNormalDisplayType; }
			set
			{
				_isNormalDisplayType = !value;
				NotifyPropertyChanged("IsNormalDisplayType");
				NotifyPropertyChanged("IsUSADisplayType");

			}
		}

		public Dictionary<string, PATIENTNAMEFORMAT> PatientNameFormatList
		{
			get { return _patientNameFormatList; }
			set { _patientNameFormatList = value; }
		}

		public KeyValuePair<string, PATIENTNAMEFORMAT> SelectedPatientNameFormat
		{
			get { return _selectedPatientNameFormat; }
			set
			{ 
				_selectedPatientNameFormat = value;
				NotifyPropertyChanged("SelectedPatientNameFormat");
			}
		}

		/// <summary>
		/// Forwards to the current volume. When no volume was found, the getter returns empty and
		/// the setter only raises the notification, dropping the value.
		/// </summary>
		public string LocalPath
		{
			get { return _localVolume != null ? _localVolume.LocalPath : string.Empty; }
			set
			{
				if (_localVolume != null)
				{
					_localVolume.LocalPath = value;
				}
				NotifyPropertyChanged("LocalPath");
			}
		}

		/// <summary>
		/// Derived, not stored: true only outside client mode with SQLite selected. The
		/// IsClientMode and SelectedServerServiceType setters raise it, because it has no setter of
		/// its own.
		/// </summary>
		public bool IsSQLiteServerMode
		{
			get { return !IsClientMode && _selectedServerServiceType.Value == SERVICETYPE.SQLite; }
		}

		public bool IsClientMode
		{
			get { return _isClientMode; }
			set
			{
				_isClientMode = value;
				NotifyPropertyChanged("IsClientMode");
				NotifyPropertyChanged("IsSQLiteServerMode");
			}
		}

		public bool NetworkVerify
		{
			get { return _networkVerify; }
			set
			{
				_networkVerify = value;
				NotifyPropertyChanged("NetworkVerify");
			}
		}

		public List<RayKeyValuePair<string,SERVICETYPE>> ServerServiceType
		{
			get { return _serverServiceType; }
		}

		/// <summary>
		/// Choosing a service type switches the live data service at once through CreateService;
		/// CloseView later calls SetServerService, which recreates the service only if the live
		/// type differs from the saved one.
		/// </summary>
		public RayKeyValuePair<string,SERVICETYPE> SelectedServerServiceType
		{
			get { return _selectedServerServiceType; }
			set
			{
				_selectedServerServiceType = value;
				DataConnector.Instance.CreateService(_selectedServerServiceType.Value);
				NotifyPropertyChanged("SelectedServerServiceType");
				NotifyPropertyChanged("IsSQLiteServerMode");
			}
		}

		public List<RayKeyValuePair<string,RIOVIEWTYPE>> RIOViewType
		{
			get { return _rioviewType; }
		}

		/// <summary>
		/// RIOViewTypeChanged runs only when the value differs, by the pair type's != operator, and
		/// a view is attached. The constructor path, where _view is null, just stores the value.
		/// </summary>
		public RayKeyValuePair<string,RIOVIEWTYPE> SelectedRIOviewType
		{
			get { return _selectedRIOViewType; }
			set
			{
				if (_selectedRIOViewType != value && _view != null)
				{
					_selectedRIOViewType = value;
					RIOViewTypeChanged();
				}
				else
				{
					_selectedRIOViewType = value;
				}
				NotifyPropertyChanged("SelectedRIOviewType");
			}
		}

		public string ServerIP
		{
			get { return _serverIP; }
			set
			{
				_serverIP = value;
				NotifyPropertyChanged("ServerIP");
			}
		}

		public string UserName
		{
			get { return _userName; }
			set
			{
				_userName = value;
				NotifyPropertyChanged("UserName");
			}
		}

		/// <summary>
		/// Plain flag with no change notification; the constructor sets it to true.
		/// </summary>
		public bool IsBackupEnabled
		{
			get { return _isenabled; }
			set
			{
				_isenabled = value;
			}
		}

		public bool IsServerConnectSucceed
		{
			get { return _isServerConnectSucceed; }
			set
			{
				_isServerConnectSucceed = value;
			}
		}

		public List<RayKeyValuePair<string, string>> EncodingType
		{
			get { return _encodingType; }
		}

		public RayKeyValuePair<string, string> Encoding_SelectedItem
		{
			get { return _encoding_SelectedItem; }
			set
			{
				_encoding_SelectedItem = value;
				NotifyPropertyChanged("Encoding_SelectedItem");
			}
		}

		public bool IsSeriesThumbnailType
		{
			get { return _isSeriesThumbnailType; }
			set
			{
				_isSeriesThumbnailType = value;
				NotifyPropertyChanged("IsSeriesThumbnailType");
				NotifyPropertyChanged("IsInstanceThumbnailType");
			}
		}

		public bool IsInstanceThumbnailType
		{
			get { return !_isSeriesThumbnailType; }
			set
			{
				_isSeriesThumbnailType = !value;
				NotifyPropertyChanged("IsSeriesThumbnailType");
				NotifyPropertyChanged("IsInstanceThumbnailType");
			}
		}

		public bool ShowRuler
		{
			get { return _showRuler; }
			set
			{
				_showRuler = value;
				NotifyPropertyChanged("ShowRuler");
				NotifyPropertyChanged("HideRuler");
			}
		}

		public bool HideRuler
		{
			get { return !_showRuler; }
			set
			{
				_showRuler = !value;
				NotifyPropertyChanged("ShowRuler");
				NotifyPropertyChanged("HideRuler");
			}
		}

		public bool ShowImagePosition
		{
			get { return _showImagePosition; }
			set
			{
				_showImagePosition = value;
				NotifyPropertyChanged("ShowImagePosition");
				NotifyPropertyChanged("HideImagePosition");
			}
		}

		public bool HideImagePosition
		{
			get { return !_showImagePosition; }
			set
			{
				_showImagePosition = !value;
				NotifyPropertyChanged("ShowImagePosition");
				NotifyPropertyChanged("HideImagePosition");
			}
		}

		/// <summary>
		/// Null or empty input is ignored, so the previous wait text stays on screen.
		/// </summary>
		public string ReadyComment
		{
			get { return _readyComment; }
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					_readyComment = value;
					NotifyPropertyChanged("ReadyComment");
				}
			}
		}

		public bool UseIOTwainDevice
		{
			get { return _useIOTwainDevice; }
			set
			{
				_useIOTwainDevice = value;
				NotifyPropertyChanged("UseIOTwainDevice");
			}
		}

		public bool UseIOTwainVerticalFlip
		{
			get { return _useIOTwainVerticalFlip; }
			set
			{
				_useIOTwainVerticalFlip = value;
				NotifyPropertyChanged("UseIOTwainVerticalFlip");
			}
		}

		public bool UseIOTwainHorizontalFlip
		{
			get { return _useIOTwainHorizontalFlip; }
			set
			{
				_useIOTwainHorizontalFlip = value;
				NotifyPropertyChanged("UseIOTwainHorizontalFlip");
			}
		}

		public List<string> IOSensorTypeList
		{
			get { return _ioSensorTypeList; }
		}

		public int IOSensorType_SelectedItem
		{
			get { return _ioSensorType_SelectedItem; }
			set
			{
				_ioSensorType_SelectedItem = value;
				NotifyPropertyChanged("IOSensorType_SelectedItem");
			}
		}

		public Dictionary<FMXViewMode, string> IOFMXModeDictionary
		{
			get { return _ioFMXModeDic;}
		}

		public string IOFMXMode_SelectedItem
		{
			get { return _ioFMXMode_SelectedItem; }
			set
			{
				_ioFMXMode_SelectedItem = value;
				NotifyPropertyChanged("IOFMXMode_SelectedItem");
			}
		}

		public Dictionary<double, string> IOImagePercentDictionary
		{
			get { return _ioImagePercentDic; }
		}

		public string ImageFiton_SelectedItem
		{
			get { return _imageFiton_SelectedItem; }
			set
			{
				_imageFiton_SelectedItem = value;
				NotifyPropertyChanged("ImageFiton_SelectedItem");
			}
		}

		public bool UsePanoCutting
		{
			// Reads false whenever pano/ceph use is off, whatever the field holds, and
			// SaveConfiguration writes this getter result, not the raw field.
			get { return CommonConfig.Handle.IsUsePanoCeph && _usePanoCutting; }
			set
			{
				_usePanoCutting = value;
				NotifyPropertyChanged("UsePanoCutting");
			}
		}

		public bool UsePanoCuttingVisible
		{
			get { return CommonConfig.Handle.IsUsePanoCeph; }
		}

		public bool UseICTwainDevice
		{
			get { return _useICTwainDevice; }
			set
			{
				_useICTwainDevice = value;
				NotifyPropertyChanged("UseICTwainDevice");
			}
		}

		public List<int> TwainVersionList
		{
			get { return _twainVersionlist; }
			set
			{
				_twainVersionlist = value;
				NotifyPropertyChanged("TwainVersionList");
			}
		}

		public int TwainVersionSelectItem
		{
			get { return _twainVersionSelectitem; }
			set
			{
				_twainVersionSelectitem = value;
				NotifyPropertyChanged("TwainVersionSelectItem");
			}
		}

		public bool UseICTwainVerticalFlip
		{
			get { return _useICTwainVerticalFlip; }
			set
			{
				_useICTwainVerticalFlip = value;
				NotifyPropertyChanged("UseICTwainVerticalFlip");
			}
		}

		public bool UseICTwainHorizontalFlip
		{
			get { return _useICTwainHorizontalFlip; }
			set
			{
				_useICTwainHorizontalFlip = value;
				NotifyPropertyChanged("UseICTwainHorizontalFlip");
			}
		}

		public bool IsUsedIOCameraCaptureKey
		{
			get { return _isUsedIOCameraCaptureKey; }
			set
			{
				_isUsedIOCameraCaptureKey = value;
				NotifyPropertyChanged("IsUsedIOCameraCaptureKey");
			}
		}

		public string CustomCaptureKey
		{
			get { return _customCaptureKey; }
			set
			{
				_customCaptureKey = value;
				NotifyPropertyChanged("CustomCaptureKey");
			}
		}

		/// <summary>
		/// Keeps the three favorite picks distinct: a non-empty value equal to another pick clears
		/// that combo box's selection through _view, so _view must be set whenever such a match can
		/// occur.
		/// </summary>
		public string FirstFavoriteManufacture
		{
			get { return _firstFavoriteManufacture; }
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					if (value == _secondFavoriteManufacture)
					{
						_view._secondFavority.SelectedIndex = -1;
					}

					if (value == _thirdFavoriteManufacture)
					{
						_view._thridFavority.SelectedIndex = -1;
					}
				}

				_firstFavoriteManufacture = value;

				NotifyPropertyChanged("FirstFavoriteManufacture");
			}
		}

		public string SecondFavoriteManufacture
		{
			get { return _secondFavoriteManufacture; }
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					if (value == _firstFavoriteManufacture)
					{
						_view._firstFavority.SelectedIndex = -1;
					}

					if (value == _thirdFavoriteManufacture)
					{
						_view._thridFavority.SelectedIndex = -1;
					}
				}

				_secondFavoriteManufacture = value;

				NotifyPropertyChanged("SecondFavoriteManufacture");
			}
		}

		public string ThirdFavoriteManufacture
		{
			get { return _thirdFavoriteManufacture; }
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					if (value == _firstFavoriteManufacture)
					{
						_view._firstFavority.SelectedIndex = -1;
					}

					if (value == _secondFavoriteManufacture)
					{
						_view._secondFavority.SelectedIndex = -1;
					}
				}

				_thirdFavoriteManufacture = value;

				NotifyPropertyChanged("ThirdFavoriteManufacture");
			}
		}

		public ObservableCollection<string> Manufactures
		{
			get { return _manufactures; }
			set { _manufactures = value; }
		}

		/// <summary>
		/// Setting true stores the color; setting false changes nothing. All five names are raised
		/// so every radio button re-reads its getter.
		/// </summary>
		public bool IsImplantNone
		{
			get
			{
				// System.Drawing.Color equality also compares the known-color identity, so a color
				// built from matching ARGB values is not equal to Color.Gray and none of the five
				// options reads true.
				return _implantColor == Color.Gray;
			}

			set
			{
				if (value)
				{
					_implantColor = Color.Gray;
				}

				NotifyPropertyChanged("IsImplantNone");
				NotifyPropertyChanged("IsImplantRed");
				NotifyPropertyChanged("IsImplantGreen");
				NotifyPropertyChanged("IsImplantBlue");
				NotifyPropertyChanged("IsImplantYellow");
			}
		}

		public bool IsImplantRed
		{
			get
			{
				return _implantColor == Color.Red;
			}

			set
			{
				if (value)
				{
					_implantColor = Color.Red;
				}

				NotifyPropertyChanged("IsImplantNone");
				NotifyPropertyChanged("IsImplantRed");
				NotifyPropertyChanged("IsImplantGreen");
				NotifyPropertyChanged("IsImplantBlue");
				NotifyPropertyChanged("IsImplantYellow");
			}
		}

		public bool IsImplantGreen
		{
			get
			{
				return _implantColor == Color.Green;
			}

			set
			{
				if (value)
				{
					_implantColor = Color.Green;
				}

				NotifyPropertyChanged("IsImplantNone");
				NotifyPropertyChanged("IsImplantRed");
				NotifyPropertyChanged("IsImplantGreen");
				NotifyPropertyChanged("IsImplantBlue");
				NotifyPropertyChanged("IsImplantYellow");
			}
		}

		public bool IsImplantBlue
		{
			get
			{
				return _implantColor == Color.Blue;
			}

			set
			{
				if (value)
				{
					_implantColor = Color.Blue;
				}

				NotifyPropertyChanged("IsImplantNone");
				NotifyPropertyChanged("IsImplantRed");
				NotifyPropertyChanged("IsImplantGreen");
				NotifyPropertyChanged("IsImplantBlue");
				NotifyPropertyChanged("IsImplantYellow");
			}
		}

		public bool IsImplantYellow
		{
			get
			{
				return _implantColor == Color.Yellow;
			}

			set
			{
				if (value)
				{
					_implantColor = Color.Yellow;
				}

				NotifyPropertyChanged("IsImplantNone");
				NotifyPropertyChanged("IsImplantRed");
				NotifyPropertyChanged("IsImplantGreen");
				NotifyPropertyChanged("IsImplantBlue");
				NotifyPropertyChanged("IsImplantYellow");
			}
		}

		public string LocalAETitle
		{
			get { return _localAETitle; }
			set
			{
				_localAETitle = value;
				NotifyPropertyChanged("LocalAETitle");
			}
		}

		public ObservableCollection<DicomPrintInformation> PrintSCPList
		{
			get { return _printSCPList; }
		}

		public DicomPrintInformation SelectedPrintSCP
		{
			get { return _selectedPrintSCP; }
			set
			{
				_selectedPrintSCP = value;
				NotifyPropertyChanged("SelectedPrintSCP");
			}
		}

		public bool IsUseFavorite
		{
			get { return _isUseFavorite; }
			set
			{
				_isUseFavorite = value;
				NotifyPropertyChanged("IsUseFavorite");
			}
		}

		public ObservableCollection<FavoriteItem> SelectedCollection
		{
			get { return _selectedCollection; }
			set { _selectedCollection = value; }
		}

		public IEnumerable<FavoriteItem> AnnotationFavoriteCollection
		{
			// Annotation-side view over the unselected favorites: Common, Annotation and
			// Measurement groups. It is re-evaluated each time it is read.
			get { return _totalFavoriteCollection.Where(f => f.Group == FavoriteGroup.Common || f.Group == FavoriteGroup.Annotation || f.Group == FavoriteGroup.Measurement); }
		}

		public IEnumerable<FavoriteItem> ControlFavoriteCollection
		{
			// Control-side view over the unselected favorites: None, ImageControl, Manipulation
			// and Process groups.
			get { return _totalFavoriteCollection.Where(f => f.Group == FavoriteGroup.None || f.Group == FavoriteGroup.ImageControl || f.Group == FavoriteGroup.Manipulation || f.Group == FavoriteGroup.Process); }
		}

		public List<FavoriteItem> TotalFavoriteCollection
		{
			get { return _totalFavoriteCollection; }
		}

		public event ServerChangedEventHandler ServerChagnedEvent
		{
			add
			{
				_serverChangedEvent += value;
			}
			remove
			{
				_serverChangedEvent -= value;
			}
		}

		public List<string> LanguageList
		{
			get
			{
				return CommonConfig.Handle.LanguageList;
			}
		}

		/// <summary>
		/// 언어 설정!
		/// </summary>
		public string SelectedLanguage
		{
			get
			{
				return this._selectedLanguage;
			}
			set
			{
				// Notifies only on a real change; SaveConfiguration later compares this value with
				// CommonConfig to decide which restart message to show.
				if (value != this._selectedLanguage)
				{
					this._selectedLanguage = value;
					NotifyPropertyChanged("SelectedLanguage");
				}
			}
		}

		public List<string> DateFormats
		{
			get
			{
				return CommonConfig.Handle.DateFormats;
			}
		}

		/// <summary>
		/// 날짜 표시 방법
		/// MM/dd/yyyy
		/// dd/MM/yyyy
		/// yyyy-MM-dd
		/// </summary>
		public string SelectedDateFormat
		{
			get
			{
				return this._selectedDateFormat;
			}
			set
			{
				if (value != this._selectedDateFormat)
				{
					this._selectedDateFormat = value;
					NotifyPropertyChanged("SelectedDateFormat");
				}
			}
		}

		/// <summary>
		/// 소프트웨어 키보드 사용 여부
		/// </summary>
		public bool IsUsedScreenKeyboardButton
		{
			get
			{
				return this._isUsedScreenKeyboardButton;
			}
			set
			{
				this._isUsedScreenKeyboardButton = value;
				NotifyPropertyChanged("IsUsedScreenKeyboardButton");
				NotifyPropertyChanged("IsUnusedScreenKeyboardButton");
			}
		}

		public bool IsUnusedScreenKeyboardButton
		{
			get
			{
				return !this._isUsedScreenKeyboardButton;
			}
			set
			{
				this._isUsedScreenKeyboardButton = !value;
				NotifyPropertyChanged("IsUsedScreenKeyboardButton");
				NotifyPropertyChanged("IsUnusedScreenKeyboardButton");
			}
		}

		#endregion Property

		#region Constructor

		/// <summary>
		/// The option lists are built first because every Initialize* method looks its saved values
		/// up in them. The server verify must come before the volume search and
		/// InitializeInstitution, which both depend on its result. Everything sits in one try, so
		/// an exception skips all later steps.
		/// </summary>
		public ConfigurationViewModel()
		{
			try
			{
                _serverServiceType = new List<RayKeyValuePair<string, SERVICETYPE>>();
                _serverServiceType.Add(new RayKeyValuePair<string,SERVICETYPE>(StringResource.Handle.FindResource("ServerConfig_ServerService_SqLite"), SERVICETYPE.SQLite));
				_serverServiceType.Add(new RayKeyValuePair<string, SERVICETYPE>(StringResource.Handle.FindResource("ServerConfig_ServerService_Postgre"), SERVICETYPE.Postgresql));

				_rioviewType = new List<RayKeyValuePair<string, RIOVIEWTYPE>>();
                _rioviewType.Add(new RayKeyValuePair<string,RIOVIEWTYPE>(StringResource.Handle.FindResource("ServerConfig_RIOViewType_Server"), RIOVIEWTYPE.RIOVIEWSERVER));
                _rioviewType.Add(new RayKeyValuePair<string,RIOVIEWTYPE>(StringResource.Handle.FindResource("ServerConfig_RIOViewType_Client"), RIOVIEWTYPE.RIOVIEWCLIENT));

				_patientNameFormatList = new Dictionary<string, PATIENTNAMEFORMAT>();
				_patientNameFormatList.Add(StringResource.Handle.FindResource("Config_PatientName_Format1"), PATIENTNAMEFORMAT.CommaSeparatedAndPaddedComponents);
				_patientNameFormatList.Add(StringResource.Handle.FindResource("Config_PatientName_Format2"), PATIENTNAMEFORMAT.CommaSeparatedAndNoPaddedComponents);
				_patientNameFormatList.Add(StringResource.Handle.FindResource("Config_PatientName_Format3"), PATIENTNAMEFORMAT.SpaceSeparated);

				// These defaults stand only until InitializeGeneral overwrites them with the saved
				// values.
				_toothNumberingType = new List<ToothNumberingType>{ ConfigModule.ToothNumberingType.FDI, ConfigModule.ToothNumberingType.USA};
				ToothNumberingType_SelectedItem = _toothNumberingType[0];

				_ciphersType = new List<string> { "0.0", "0.00", "0.000" };
				CiphersType_SelectedItem = _ciphersType[0];

				_unitOfLengthType = new List<UnitOfLengthType> { ConfigModule.UnitOfLengthType.PIXCEL, ConfigModule.UnitOfLengthType.MM, ConfigModule.UnitOfLengthType.INCH };
				UnitOfLengthType_SelectedItem = _unitOfLengthType[0];

				_defaultPatientSearchDictionary = new Dictionary<DefaultPatientSearchType, string>();

				_defaultPatientSearchDictionary.Add(DefaultPatientSearchType.CurrentMonth, StringResource.Handle.FindResource("Config_DefaultSearch_Today"));
				_defaultPatientSearchDictionary.Add(DefaultPatientSearchType.None, StringResource.Handle.FindResource("Config_DefaultSearch_None"));

				// Default choice is stored as the display text, matching how the view selects it.
				DefaultSearchingType_SelectedItem = DefaultPatientSearchDictionary[DefaultPatientSearchType.CurrentMonth];

				_idSearchMatchingDictionary = new Dictionary<IDSearchMatchingType, string>();
				_idSearchMatchingDictionary.Add(IDSearchMatchingType.MidLikeMatching, StringResource.Handle.FindResource("Config_PatientIDSearch_MidLike"));
				_idSearchMatchingDictionary.Add(IDSearchMatchingType.PreLikeMatching, StringResource.Handle.FindResource("Config_PatientIDSearch_PreLike"));
				_idSearchMatchingDictionary.Add(IDSearchMatchingType.PostLikeMatching, StringResource.Handle.FindResource("Config_PatientIDSearch_PostLike"));
				_idSearchMatchingDictionary.Add(IDSearchMatchingType.FullMatching, StringResource.Handle.FindResource("Config_PatientIDSearch_FullMatching"));

				// Assigned to the field directly, so no notification is raised before the view
				// exists.
				_idSearchMatching_SelectedIndex = 0;

				// Key is the character-set term stored in SpecificCharacterSet, and Value is the
				// label shown to the user.
				_encodingType = new List<RayKeyValuePair<string, string>>();
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 100", "Latin Alphabet No. 1 Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 101", "Latin Alphabet No. 2 Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 109", "Latin Alphabet No. 3 Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 110", "Latin Alphabet No. 4 Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 144", "Cyrillic Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 127", "Arabic Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 126", "Greek Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 138", "Hebrew Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 148", "Latin Alphabet No. 5 (Turkish) Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 13", "JIS X 0201 (Shift JIS) Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 166", "TIS 620-2533 (Thai) Unextended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO_IR 192", "Unicode in UTF-8"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 6", "English"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 100", "Latin Alphabet No. 1 Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 101", "Latin Alphabet No. 2 Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 109", "Latin Alphabet No. 3 Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 110", "Latin Alphabet No. 4 Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 144", "Cyrillic Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 127", "Arabic Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 126", "Greek Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 138", "Hebrew Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 148", "Latin Alphabet No. 5 (Turkish) Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 13", "JIS X 0201 (Shift JIS) Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 166", "TIS 620-2533 (Thai) Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 87", "JIS X 0208 (Kanji) Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 159", "JIS X 0212 (Kanji) Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("ISO 2022 IR 149", "KS X 1001 (Hangul and Hanja) Extended"));
				_encodingType.Add(new RayKeyValuePair<string, string>("GB18030", "Chinese (Simplified) Extended"));

				_ioSensorTypeList = new List<string>();
				_ioSensorTypeList.Add(StringResource.Handle.FindResource("Common_SensorType_RIOSensor_RIS500"));
				_ioSensorTypeList.Add(StringResource.Handle.FindResource("Common_SensorType_RIOSensor_E2V"));

				_ioFMXModeDic = new Dictionary<FMXViewMode, string>();
				_ioFMXModeDic.Add(FMXViewMode.FMXView4, "FMXMode 4, 7, 12, 18");
				_ioFMXModeDic.Add(FMXViewMode.FMXView10, "FMXMode 10, 12, 14, 18");

				// InitializeIntraOralInfo finds the saved percent by exact double key, so a stored
				// value equal to none of these keys leaves the selection unset.
				_ioImagePercentDic = new Dictionary<double, string>();

				_ioImagePercentDic.Add(1, "Fiton");
				_ioImagePercentDic.Add(0.9, "90%");
				_ioImagePercentDic.Add(0.8, "80%");
				_ioImagePercentDic.Add(0.7, "70%");
				_ioImagePercentDic.Add(0.6, "60%");
				_ioImagePercentDic.Add(0.5, "50%");
				_ioImagePercentDic.Add(0.4, "40%");
				_ioImagePercentDic.Add(0.3, "30%");
				_ioImagePercentDic.Add(0.2, "20%");
				_ioImagePercentDic.Add(0.1, "10%");

				_twainVersionlist = new List<int> {1, 2};

				// Default TWAIN version; InitializeIntraOralInfo replaces it with the saved one.
				_twainVersionSelectitem = 2;

				_localVolume = null;

				// Search filter for the active volume; ServerApplyMethod builds the same filter.
				VolumeInformation findVolume = new VolumeInformation();
				findVolume.VolumeState = 1;
				findVolume.Port = -1;
				VolumeInformation[] volumeInformations = null;
				// Verifies the server with the saved type, address and credentials; a failure
				// leaves _localVolume null and the institution unloaded.
				_isServerConnectSucceed = ServerConnectionManager.Handle.ServerVerify(true, CommonConfig.Handle.SelectedRIOViewType, CommonConfig.Handle.WebServerIP, CommonConfig.Handle.SelectedRIOViewUserName, CommonConfig.Handle.SelectedRIOViewPassword);
				if (_isServerConnectSucceed)
				{
					DataConnector.Handle.SearchVolume(findVolume, ref volumeInformations);
					if (volumeInformations != null && volumeInformations.Length > 0)
					{
						_localVolume = volumeInformations[0];
					}
				}

				InitializeCommon();
				InitializeInstitution();
				InitializeGeneral();
				InitializeViewer();
				InitializeDICOMInfo();
				InitializeIntraOralInfo();
                                InitializePrintSCP();
                                InitializeFavoriteTool();
				// InitializeKeyPadType is not in this list; it runs only when the view becomes
				// visible.
				InirializePatientDisplay();
				// false skips copying the verify result into NetworkVerify here.
				InitializeNetwork(false);

				_showWaitView = null;

				_sqlitedbfilename = @"C:\Ray\SQLite\aproject.db";
				_sqlitebackupfilepath = @"C:\Ray\SQLite\Backup";

				this.IsBackupEnabled = true;

				// Set last so its setter also re-raises IsSQLiteServerMode once the service type
				// has been chosen.
				IsClientMode = (CommonConfig.Handle.SelectedRIOViewType == RIOVIEWTYPE.RIOVIEWCLIENT);
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		/// <summary>
		/// Detaches the visibility handler from the view when this object is finalized.
		/// </summary>
		~ConfigurationViewModel()
		{
			if (_view != null)
			{
				_view.IsVisibleChanged -= IsVisibleChanged;
			}
		}
		#endregion Constructor

		#region Initialize

		private void InitializeCommon()
		{
			this.SelectedLanguage = CommonConfig.Handle.Language;
			this.SelectedDateFormat = CommonConfig.Handle.UserDateString;
			this.IsUsedScreenKeyboardButton = CommonConfig.Handle.UseScreenKeyboardButton;
		}

		/// <summary>
		/// Resets the institution fields to empty first, so a failed or skipped search leaves
		/// nothing stale. The fields are written directly, so the change flags stay clear.
		/// </summary>
		private void InitializeInstitution()
		{
			try
			{
				_isLogofileChanged = false;
				_isInstitutionChanged = false;

				_institutionName = string.Empty;
				_institutionDirector = string.Empty;
				_institutionLogoFilePath = string.Empty;

				IConnector connector = DataConnector.Handle;

				// Without a successful constructor verify the whole lookup is skipped, and
				// CommonConfig and the view are not updated.
				if (_isServerConnectSucceed)
				{
					InstitutionInformation findInfo = new InstitutionInformation();

					// Only the institution with ID "0" is looked up, and the first match is used.
					findInfo.InstitutionID = "0";

					InstitutionInformation[] infoArray = null;

					if (connector.SearchInstitution(findInfo, ref infoArray) && infoArray != null && infoArray.Length > 0)
					{
						_institution = infoArray[0];
						_institutionName = _institution.InstitutionName;
						_institutionDirector = _institution.Director;

						if (!string.IsNullOrEmpty(_institution.LogoPath))
						{
							// The logo is downloaded to a fixed file under the application's
							// Temp\Logo folder, and each download overwrites the previous one.
							_institutionLogoFilePath = Path.Combine(AdministratorConfig.Handle.AppPath, "Temp", "Logo", "Logo");

							if (!Directory.Exists(Path.GetDirectoryName(_institutionLogoFilePath)))
							{
								Directory.CreateDirectory(Path.GetDirectoryName(_institutionLogoFilePath));
							}

							// The first DownloadFile argument is true when AdministratorConfig is
							// not in upload mode.
							bool isCom = !AdministratorConfig.Handle.IsUpload;

							if (!AdaptorDataFactory.DownloadFile(isCom, _institution.LogoPath, _institutionLogoFilePath, true))
							{
								LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Failed to download institution file. - {0}", _institutionLogoFilePath));
							}
						}
					}

					// Pushed to CommonConfig even when the search found nothing, in which case the
					// three values are empty strings.
					CommonConfig.Handle.InstitutionName = _institutionName;
					CommonConfig.Handle.InstitutionDirector = _institutionDirector;
					CommonConfig.Handle.InstitutionLogoPath = _institutionLogoFilePath;

					NotifyPropertyChanged("InstitutionName");
					NotifyPropertyChanged("InstitutionDirector");
					NotifyPropertyChanged("InstitutionLogo");
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void InitializeGeneral()
		{
			try
			{
				ToothNumberingType_SelectedItem = CommonConfig.Handle.ToothNumbering;
				CiphersType_SelectedItem = CommonConfig.Handle.CiphersString;
				UnitOfLengthType_SelectedItem = CommonConfig.Handle.UnitOfLength;

				// The dictionary indexer throws when the saved value has no entry; the catch then
				// skips the ID-matching step below.
				DefaultSearchingType_SelectedItem = DefaultPatientSearchDictionary[CommonConfig.Handle.DefaultPatientSearch];

				IDSearchMatching_SelectedIndex = (int)CommonConfig.Handle.IDSearchMatchingType;
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void InitializeKeyPadType()
		{
			try
			{
				IsNormalKeyPad = CommonConfig.Handle.Is_PatientID_KeyPad_Normal;
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void InitializeViewer()
		{
			try
			{
				// Created only once and left empty here; SaveConfiguration writes a favorite pick
				// only if this list contains it.
				if (_manufactures == null)
				{
					_manufactures = new ObservableCollection<string>();
				}

				IsSeriesThumbnailType = CommonConfig.Handle.ThumbnailType == ThumbnailType.SERIES;

				ShowRuler = CommonConfig.Handle.UseRuler;
				ShowImagePosition = CommonConfig.Handle.ShowImagePosition;

				// These setters can clear each other's combo boxes through _view when saved picks
				// repeat.
				FirstFavoriteManufacture = CommonConfig.Handle.FirstManufacture;
				SecondFavoriteManufacture = CommonConfig.Handle.SecondManufacture;
				ThirdFavoriteManufacture = CommonConfig.Handle.ThirdManufacture;

				// Written to the field, bypassing the radio setters, and then all five names are
				// raised in one pass.
				_implantColor = CommonConfig.Handle.ImplantColor;

				NotifyPropertyChanged("IsImplantNone");
				NotifyPropertyChanged("IsImplantRed");
				NotifyPropertyChanged("IsImplantGreen");
				NotifyPropertyChanged("IsImplantBlue");
				NotifyPropertyChanged("IsImplantYellow");
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void InitializeDICOMInfo()
		{
			try
			{
				// Linear match on the stored character-set term; with no match the previous
				// selection is kept.
				foreach (var item in _encodingType)
				{
					if (item.Key == CommonConfig.Handle.SpecificCharacterSet)
					{
						Encoding_SelectedItem = item;
						break;
					}
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void InitializeIntraOralInfo()
		{
			try
			{
				IOSensorType_SelectedItem = (int)CommonConfig.Handle.UseIOSensorType;

				// ContainsKey guards both lookups, so an unknown saved value leaves the earlier
				// selection in place.
				if (IOFMXModeDictionary.ContainsKey(CommonConfig.Handle.SelectedFMXViewMode))
				{
					IOFMXMode_SelectedItem = IOFMXModeDictionary[CommonConfig.Handle.SelectedFMXViewMode];
				}
				if (IOImagePercentDictionary.ContainsKey(CommonConfig.Handle.IOImagePercent))
				{
					ImageFiton_SelectedItem = IOImagePercentDictionary[CommonConfig.Handle.IOImagePercent];
				}

				UseIOTwainDevice = CommonConfig.Handle.UseIOTwainDevice;
				TwainVersionSelectItem = CommonConfig.Handle.TwainVersion;
				UseIOTwainVerticalFlip = CommonConfig.Handle.UseIOTwainVerticalFlip;
				UseIOTwainHorizontalFlip = CommonConfig.Handle.UseIOTwainHorizontalFlip;
				UsePanoCutting = CommonConfig.Handle.IsUsePanoCutting;
				UseICTwainDevice = CommonConfig.Handle.UseICTwainDevice;
				UseICTwainVerticalFlip = CommonConfig.Handle.UseICTwainVerticalFlip;
				UseICTwainHorizontalFlip = CommonConfig.Handle.UseICTwainHorizontalFlip;

				IsUsedIOCameraCaptureKey = CommonConfig.Handle.IsUsedCameraCaptureKey;
				CustomCaptureKey = CommonConfig.Handle.CameraCaptureKey;
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void InitializePrintSCP()
		{
			try
			{
				_localAETitle = CommonConfig.Handle.LocalAETitle;

				if (_printSCPList == null)
				{
					_printSCPList = new ObservableCollection<DicomPrintInformation>();
				}

				// Rebuilt on each load. The cast adds the same objects held in CommonConfig's
				// list, not copies, and only DICOM print entries are kept.
				_printSCPList.Clear();

				foreach (PrintInformation info in CommonConfig.Handle.PrintInfoList)
				{
					if (info.IsDicomPrint)
					{
						_printSCPList.Add((DicomPrintInformation)info);
					}
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void InitializeFavoriteTool()
		{
			try
			{
				this.IsUseFavorite = CommonConfig.Handle.IsUseFavorite;

				RefreshCollection();
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void InirializePatientDisplay()
		{
			try
			{
				this.IsNormalDisplayType = CommonConfig.Handle.IsPatientNameDisplayFull;
				this.IsUSADisplayType = !this.IsNormalDisplayType;
				// First() throws when the saved format matches no entry; the catch logs it and the
				// selection stays unchanged.
				this.SelectedPatientNameFormat = _patientNameFormatList.Where(p => p.Value == CommonConfig.Handle.PatientNameFormat).First();
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		/// <summary>
		/// 네트워크 폼의 값을 초기화 한다.
		/// </summary>
		/// <param name="checkNetworkVerify">true 일 경우만 서버의 연결을 시도한다.</param>
		private void InitializeNetwork(bool checkNetworkVerify)
		{
			try
			{
				// FirstOrDefault yields the default pair when the saved type is not listed, and
				// the setter then recreates the data service for that value.
				SelectedServerServiceType = ServerServiceType.Where(p => p.Value == CommonConfig.Handle.SelectedServiceType).FirstOrDefault();
				// Indexes the list by the enum's numeric value, so the list order must follow
				// RIOVIEWTYPE: server entry first, client second.
				SelectedRIOviewType = RIOViewType[(int)CommonConfig.Handle.SelectedRIOViewType];

				this.ServerIP = CommonConfig.Handle.WebServerIP;
                                this.UserName = CommonConfig.Handle.SelectedRIOViewUserName;

                                // The password lives only in the view, so it is filled in only
                                // once the window is attached.
                                if (_view != null)
                                {
                                    _view.Password = CommonConfig.Handle.SelectedRIOViewPassword;
                                }

				if (checkNetworkVerify)
				{
					// Copies the constructor's verify result into NetworkVerify in client mode
					// rather than contacting the server again.
					if (CommonConfig.Handle.SelectedRIOViewType == RIOVIEWTYPE.RIOVIEWCLIENT)
					{
						if (_server == null)
						{
							_server = new ServerConnection();
						}
						_networkVerify = _isServerConnectSucceed;
					}
				}

				NotifyPropertyChanged("IsClientMode");
				NotifyPropertyChanged("NetworkVerify");
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		#endregion Initialize

		#region Events
		/// <summary>
		/// ConfigView의 데이터 콘텍스트
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// The view comes from the event's original source; any other source leaves _view
				// null and no handler attached.
				_view = e.OriginalSource as ConfigView;

				if (_view != null)
				{
					_view.IsVisibleChanged += IsVisibleChanged;
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		public void IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// Fires on both show and hide; only a show reloads, and every reload throws away
				// unsaved edits from the last visit.
				if (_view != null && _view.IsVisible)
				{
					InitializeCommon();
					InitializeInstitution();
					InitializeGeneral();
					InitializeKeyPadType();
					InitializeViewer();
					InitializeDICOMInfo();
					InitializeIntraOralInfo();
					InitializePrintSCP();
					InirializePatientDisplay();
					InitializeNetwork(true);

					// The favorites are reloaded from storage before InitializeFavoriteTool splits
					// them into the selected and unselected lists.
					FavoriteList.Handle.Load();
					InitializeFavoriteTool();
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		public void ChangeLogo()
		{
			try
			{
				OpenFileDialog dialog = new OpenFileDialog();

				dialog.Filter = "Image File (*.JPG, *.BMP, *.GIF, *.PNG)|*.JPG;*.BMP;*.GIF;*.PNG";

				// Only an existing file is accepted; assigning it marks the institution and the
				// logo for saving.
				if (dialog.ShowDialog() == true)
				{
					if (File.Exists(dialog.FileName))
					{
						InstitutionLogo = dialog.FileName;
					}
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		public void ChangeSQLiteDBPath()
		{
			try
			{
				ShowDriveView view = new ShowDriveView();
				UtilityModule.ViewModels.ShowDriveViewModel model = new UtilityModule.ViewModels.ShowDriveViewModel();

				model.LocalPath = this.LocalPath;

				view.DataContext = model;
				view.Owner = Application.Current.MainWindow;

				if (view.ShowDialog() == true)
				{
					// Compared case-insensitively, so a path differing only in letter case is
					// treated as unchanged and nothing happens.
					if (model.LocalPath.ToLower() != this.LocalPath.ToLower())
					{
						if (!Directory.Exists(model.LocalPath))
						{
							// If the folder cannot be created, the method logs and returns before
							// anything about the volume changes.
							try
							{
								Directory.CreateDirectory(model.LocalPath);
							}
							catch (Exception ex)
							{
								LogWriter.WriteException(ex);
								return;
							}
						}

						if (MessageBoxResult.Yes == UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("Common_Drive_MSGContent"), StringResource.Handle.FindResource("Common_Drive_MSGTitle"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
						{
							VolumeInformation current = AdaptorDataFactory.CreateVolumeInformation();
							current.LocalPath = model.LocalPath;

							VolumeInformation[] volumeArray = null;

							// The current volume is deactivated before the search, so the chosen
							// path either reactivates an existing volume or becomes a new one.
							DataConnector.Handle.DeactivateVolume();

							DataConnector.Handle.SearchVolume(current, ref volumeArray);

							bool hasResult = false;

							if (volumeArray != null && volumeArray.Count() > 0)
							{
								current.VolumeState = 1;
								// An existing volume with this path is edited to take the new
								// values and the active state.
								hasResult = DataConnector.Handle.EditVolume(volumeArray[0], current);
							}
							else
							{
								long newVolumeSeq = -1;

								current.VolumeName = string.Format("RIOView_{0}", DateTime.Now.ToString("yyyyMMddhhmmss"));
								// A new volume copies its connection details from _localVolume,
								// which is only set after a successful server search; without it
								// the new volume keeps the defaults.
								if (_localVolume != null)
								{
									current.IP = _localVolume.IP;
									current.Port = _localVolume.Port;
									current.UserID = _localVolume.UserID;
									current.UserPW = _localVolume.UserPW;
								}
								current.VolumeState = 1;
								// AddVolume reports the new sequence through the ref argument; a
								// value of -1 or less means the add failed.
								DataConnector.Handle.AddVolume(current, ref newVolumeSeq);

								if (newVolumeSeq > -1)
								{
									hasResult = true;
								}
							}

							if (hasResult)
							{
								// The view model's path changes only after a successful edit or
								// add, and only when _localVolume exists to receive it.
								LocalPath = current.LocalPath;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		public void BackupSQLiteDB()
		{
			try
			{
				// ManualDBBackup's result decides which message box the user sees; both outcomes
				// are logged.
				if (RaySQLiteDbBackupManager.Handle.ManualDBBackup())
				{
					LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, string.Format("ConfigurationViewModel::BackupSQLiteDB"));
					UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("SQLite_Backup_SuccessMessage"), StringResource.Handle.FindResource("Common_Information"), MessageBoxButton.OK);
				}
				else
				{
					LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("ConfigurationViewModel::BackupSQLiteDB"));
					UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("SQLite_Backup_FailMessage"), StringResource.Handle.FindResource("Common_Error"), MessageBoxButton.OK);
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		public void RestoreSQLiteDB()
		{
			try
			{
				ShowDBRestoreView view = new ShowDBRestoreView();
				UtilityModule.ViewModels.ShowDBRestoreViewModel model = new UtilityModule.ViewModels.ShowDBRestoreViewModel();

				// The restore dialog is given both backup folders so the user can pick a file from
				// either.
				model.AutoBackupPath = RaySQLiteDbBackupManager.Handle.AUTO_BACKUP_FILEPATH;
				model.ManualBackupPath = RaySQLiteDbBackupManager.Handle.MANUAL_BACKUP_FILEPATH;

				view.DataContext = model;

				if (view.ShowDialog() == true)
				{
					if (MessageBoxResult.Yes == UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("SQLite_Drive_MSGContent_1") + "\n" + StringResource.Handle.FindResource("SQLite_Drive_MSGContent_2")
																					, StringResource.Handle.FindResource("SQLite_Restore_MSGTitle"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
					{
						LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, string.Format("ConfigurationViewModel::RestoreSQLiteDB Apply file - {0}", model.SelectedDbBackupFile));
						// The restore runs only after the user picks a file and confirms the
						// warning.
						if (!RaySQLiteDbBackupManager.Handle.DBRestore(model.SelectedDbBackupFile))
						{
							LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("ConfigurationViewModel::RestoreSQLiteDB file"));
							UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("SQLite_Restore_FailMessage"), StringResource.Handle.FindResource("Common_Error"));
						}
						else
						{
							UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("SQLite_Restore_SuccessMessage"), StringResource.Handle.FindResource("Common_Information"));
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		public void AddPrintSCP()
		{
			PrintSCPInformationView view = null;
			PrintSCPInformationViewModel model = null;

			try
			{
				view = new PrintSCPInformationView();
				// A null argument opens the dialog for a new entry; CurrentPrintSCP is added
				// whenever it is non-null after the dialog closes.
				model = new PrintSCPInformationViewModel(null);

				view.DataContext = model;

				view.ShowDialog();

				if (model.CurrentPrintSCP != null)
				{
					_printSCPList.Add(model.CurrentPrintSCP);
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
			finally
			{
				view.DataContext = null;
				view = null;
				model = null;
			}
		}

		public void EditPrintSCP()
		{
			PrintSCPInformationView view = null;
			PrintSCPInformationViewModel model = null;

			try
			{
				view = new PrintSCPInformationView();
				// The dialog works on the selected entry; this list is not changed here, and
				// CommonConfig picks the edit up on save.
				model = new PrintSCPInformationViewModel(_selectedPrintSCP);

				view.DataContext = model;

				view.ShowDialog();
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
			finally
			{
				view.DataContext = null;
				view = null;
				model = null;
			}
		}

		public void DeletePrintSCP()
		{
			try
			{
				if (MessageBoxResult.Yes == UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("Common_PrintSCP_Delete_Confirm"), StringResource.Handle.FindResource("Common_Confirm"), MessageBoxButton.YesNo))
				{
					// Removes the entry from the local list only; CommonConfig's print list
					// changes when SaveConfiguration rebuilds it.
					_printSCPList.Remove(_selectedPrintSCP);
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

                public void Move_TotalToSelectCollection(object sender, RoutedEventArgs e)
                {
                    try
                    {
                        IEnumerable<FavoriteItem> checkedItems = _totalFavoriteCollection.Where(d => d.IsChecked);

                        // At most 11 favorites may be selected. Example: 9 already selected plus 3
                        // checked gives 12, so the error shows and nothing moves.
                        if (11 < checkedItems.Count() + _selectedCollection.Count)
                        {
                            UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("Config_Favorite_Limitted"), StringResource.Handle.FindResource("Common_Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        // Flags are flipped on the shared FavoriteItem objects, and
                        // RefreshCollection rebuilds both lists from them.
                        foreach (var item in checkedItems)
                        {
                            item.IsSelected = true;
                            item.IsChecked = false;
                        }

                        RefreshCollection();
                    }
                    catch (Exception exception)
                    {
                        LogWriter.WriteException(exception);
                    }
                }

                public void Move_SelectToTotalCollection(object sender, RoutedEventArgs e)
                {
                    try
                    {
                        // ToList takes a snapshot before the items' flags change.
                        var target = _selectedCollection.Where(d => d.IsChecked).ToList();

                        foreach (var item in target)
                        {
                            item.IsSelected = false;
                            item.IsChecked = false;
                        }

                        RefreshCollection();
                    }
                    catch (Exception exception)
                    {
                        LogWriter.WriteException(exception);
                    }
                }

                public void Move_AllSelectToTotalCollection(object sender, RoutedEventArgs e)
                {
                    try
                    {
                        foreach (var item in _selectedCollection)
                        {
                            item.IsSelected = false;
                            item.IsChecked = false;
                        }

                        RefreshCollection();
                    }
                    catch (Exception exception)
                    {
                        LogWriter.WriteException(exception);
                    }
                }

                /// <summary>
                /// Splits FavoriteList's items by IsSelected into the two lists, reusing the same
                /// collection instances so existing bindings keep working.
                /// </summary>
                private void RefreshCollection()
                {
                    try
                    {
                        if (_totalFavoriteCollection == null)
                        {
                            _totalFavoriteCollection = new List<FavoriteItem>();
                        }

                        _totalFavoriteCollection.Clear();
                        _totalFavoriteCollection.AddRange(FavoriteList.Handle.FavoriteCollection.Where(f => !f.IsSelected));

                        if (_selectedCollection == null)
                        {
                            _selectedCollection = new ObservableCollection<FavoriteItem>();
                        }

                        _selectedCollection.Clear();

                        foreach (var item in FavoriteList.Handle.FavoriteCollection.Where(f => f.IsSelected))
                        {
                            _selectedCollection.Add(item);
                        }

                        // The total list is not observable, so its two filtered views are notified
                        // by name.
                        NotifyPropertyChanged("SelectedCollection");
                        NotifyPropertyChanged("AnnotationFavoriteCollection");
                        NotifyPropertyChanged("ControlFavoriteCollection");
                    }
                    catch (Exception exception)
                    {
                        LogWriter.WriteException(exception);
                    }
                }
        /// <summary>
        /// Writes every edited value back to the config objects, saves them, then hides the view.
        /// Server type, address and credentials are not written here; ServerApplyMethod stores
        /// those. An exception anywhere skips the remaining writes and the close.
        /// </summary>
        public void SaveConfiguration(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_isInstitutionChanged)
                {
                    InstitutionInformation newInstitution = new InstitutionInformation();

                    if (_institution != null)
                    {
                        newInstitution.InstitutionID = _institution.InstitutionID;
                        newInstitution.Email = _institution.Email;
                        newInstitution.Phone = _institution.Phone;
                    }

                    newInstitution.InstitutionName = _institutionName;
                    newInstitution.Director = _institutionDirector;

                    if (_isLogofileChanged && File.Exists(_institutionLogoFilePath))
                    {
                        // The uploaded logo is named with a timestamp plus the original extension
                        // and placed under Institution in storage.
                        string newFileName = string.Format("{0}_Logo{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), Path.GetExtension(_institutionLogoFilePath));
                        string uploadPath = Path.Combine("Institution", newFileName);

                        string uploadPath2 = AdaptorDataFactory.UploadFileToStorage(_institutionLogoFilePath, uploadPath);

                        if (string.IsNullOrEmpty(uploadPath2))
                        {
                            LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Failed to upload institution path. - {0}", _institutionLogoFilePath));
                        }

                        // LogoPath is set only when the upload returns a path; otherwise the new
                        // record carries no logo path.
                        if (!string.IsNullOrEmpty(uploadPath2))
                        {
                            newInstitution.LogoPath = uploadPath2;
                        }

                        _isLogofileChanged = false;
                    }

                    // _institution is only assigned once a server search has succeeded. If no
                    // institution was ever found, the ID stays null, the edit fails with a
                    // warning and the rest of the settings are still saved.
                    InstitutionInformation findInfo = new InstitutionInformation();

                    findInfo.InstitutionID = newInstitution.InstitutionID;

                    if (!DataConnector.Handle.EditInstitution(findInfo, newInstitution))
                    {
                        LogWriter.WriteLog(LogWriter.LOG_TYPE.WARNING, string.Format("Failed to edit institution."));
                    }

                    // The local settings are updated whether or not the server edit succeeded.
                    CommonConfig.Handle.InstitutionName = _institutionName;
                    CommonConfig.Handle.InstitutionDirector = _institutionDirector;
                    CommonConfig.Handle.InstitutionLogoPath = _institutionLogoFilePath;

                    _isInstitutionChanged = false;
                }

                CommonConfig.Handle.ToothNumbering = _toothNumberingType_SelectedItem;
                CommonConfig.Handle.CiphersString = _ciphersType_SelectedItem;
                CommonConfig.Handle.UnitOfLength = _unitOfLengthType_SelectedItem;
                // Maps the chosen display text back to its key; text that matches nothing yields
                // the enum's default value.
                CommonConfig.Handle.DefaultPatientSearch = _defaultPatientSearchDictionary.FirstOrDefault(d => d.Value == DefaultSearchingType_SelectedItem).Key;
                CommonConfig.Handle.IDSearchMatchingType = (IDSearchMatchingType)_idSearchMatching_SelectedIndex;
                CommonConfig.Handle.Is_PatientID_KeyPad_Normal = _isNormalKeyPad;
                CommonConfig.Handle.ThumbnailType = (_isSeriesThumbnailType) ? ThumbnailType.SERIES : ThumbnailType.INSTANCE;
                CommonConfig.Handle.UseRuler = _showRuler;
                CommonConfig.Handle.ShowImagePosition = _showImagePosition;

                // A pick missing from Manufactures leaves the stored value unchanged rather than
                // clearing it.
                if (Manufactures.Contains(_firstFavoriteManufacture))
                {
                    CommonConfig.Handle.FirstManufacture = _firstFavoriteManufacture;
                }

                if (Manufactures.Contains(_secondFavoriteManufacture))
                {
                    CommonConfig.Handle.SecondManufacture = _secondFavoriteManufacture;
                }

                if (Manufactures.Contains(_thirdFavoriteManufacture))
                {
                    CommonConfig.Handle.ThirdManufacture = _thirdFavoriteManufacture;
                }

                CommonConfig.Handle.ImplantColor = _implantColor;

                CommonConfig.Handle.SpecificCharacterSet = _encoding_SelectedItem.Key;

                CommonConfig.Handle.UseIOSensorType = (IOSensorType)IOSensorType_SelectedItem;
                // Reverse lookup by display text; an unmatched text yields the enum default.
                CommonConfig.Handle.SelectedFMXViewMode = _ioFMXModeDic.FirstOrDefault(d => d.Value == IOFMXMode_SelectedItem).Key;
                CommonConfig.Handle.UseIOTwainDevice = UseIOTwainDevice;
                CommonConfig.Handle.UseIOTwainVerticalFlip = UseIOTwainVerticalFlip;
                CommonConfig.Handle.UseIOTwainHorizontalFlip = UseIOTwainHorizontalFlip;
                CommonConfig.Handle.TwainVersion = TwainVersionSelectItem;
                CommonConfig.Handle.IsUsePanoCutting = UsePanoCutting;
                CommonConfig.Handle.UseICTwainDevice = UseICTwainDevice;
                CommonConfig.Handle.UseICTwainVerticalFlip = UseICTwainVerticalFlip;
                CommonConfig.Handle.UseICTwainHorizontalFlip = UseICTwainHorizontalFlip;

                // An empty capture key turns the feature off before it is saved.
                if (string.IsNullOrEmpty(CustomCaptureKey))
                {
                    this.IsUsedIOCameraCaptureKey = false;
                }

                CommonConfig.Handle.IsUsedCameraCaptureKey = IsUsedIOCameraCaptureKey;
                CommonConfig.Handle.CameraCaptureKey = CustomCaptureKey;

                // Example: a selection of "80%" saves 0.8, and an unmatched text saves 0.
                CommonConfig.Handle.IOImagePercent = _ioImagePercentDic.FirstOrDefault(d => d.Value == ImageFiton_SelectedItem).Key;

                CommonConfig.Handle.LocalAETitle = _localAETitle;

                // Walks backward so each RemoveAt leaves the indexes still to be visited
                // unchanged.
                for (int index = CommonConfig.Handle.PrintInfoList.Count - 1; index >= 0; index--)
                {
                    if (CommonConfig.Handle.PrintInfoList[index].IsDicomPrint)
                    {
                        CommonConfig.Handle.PrintInfoList.RemoveAt(index);
                    }
                }

                // Inserting at 0 in reverse keeps the local order at the front. Example: [P, D1,
                // Q] with local [A, B] becomes [P, Q], then [B, P, Q], then [A, B, P, Q].
                for (int index = _printSCPList.Count - 1; index >= 0; index--)
                {
                    CommonConfig.Handle.PrintInfoList.Insert(0, _printSCPList[index]);
                }

                CommonConfig.Handle.SelectedFavoriteList.Clear();

                foreach (var item in _selectedCollection)
                {
                    CommonConfig.Handle.SelectedFavoriteList.Add(item.Type);
                }

                // With no favorites selected, favorite use is forced off.
                if (CommonConfig.Handle.SelectedFavoriteList.Count <= 0)
                {
                    this.IsUseFavorite = false;
                }

                CommonConfig.Handle.IsUseFavorite = this.IsUseFavorite;

                // Reloads the favorites and rebuilds the two lists from the saved state.
                FavoriteList.Handle.Load();
                InitializeFavoriteTool();

                // -1 means nothing changed, 0 language only, 1 date format only, 2 both. Example:
                // the language changes (0) and then the date format changes, giving 2.
                int languageChange = -1;

                if (CommonConfig.Handle.Language != this._selectedLanguage)
                {
                    CommonConfig.Handle.Language = this._selectedLanguage;
                    languageChange = 0;
                }

                if (CommonConfig.Handle.UserDateString != this._selectedDateFormat)
                {
                    CommonConfig.Handle.UserDateString = this._selectedDateFormat;
                    languageChange = (languageChange == -1) ? 1 : 2;
                }

                if (languageChange != -1)
                {
                    string message;

                    if (languageChange == 2)
                    {
                        message = StringResource.Handle.FindResource("MSG_Changed_Both");
                    }
                    else if (languageChange == 1)
                    {
                        message = StringResource.Handle.FindResource("MSG_Changed_DateFormat");
                    }
                    else
                    {
                        message = StringResource.Handle.FindResource("MSG_Changed_Language");
                    }

                    UtilMessageBox.EmergencyShowDialog(message, StringResource.Handle.FindResource("Common_Information"));
                }

                CommonConfig.Handle.UseScreenKeyboardButton = this._isUsedScreenKeyboardButton;

                // Each config whose load failed is marked loaded and logged before the Save calls
                // below.
                if (!CommonConfig.Handle.IsLoaded)
                {
                    CommonConfig.Handle.IsLoaded = true;
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, "Fail to load CommonConfig but it save.");
                }
                if (!CustomConfig.Handle.IsLoaded)
                {
                    CustomConfig.Handle.IsLoaded = true;
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, "Fail to load CustomConfig but it save.");
                }
                if (!AdministratorConfig.Handle.IsLoaded)
                {
                    AdministratorConfig.Handle.IsLoaded = true;
                    LogWriter.WriteLog(LogWriter.LOG_TYPE.INFORM, "Fail to load AdministratorConfig but it save.");
                }

                // Runs before the saves; in server mode it sets up the SQLite share.
                SaveServerInfo();

                CommonConfig.Handle.IsPatientNameDisplayFull = IsNormalDisplayType;
                CommonConfig.Handle.PatientNameFormat = SelectedPatientNameFormat.Value;

                CommonConfig.Handle.Save();
                CommonConfig.Handle.SavePassword();
                CustomConfig.Handle.Save();
                AdministratorConfig.Handle.Save();

                // Hides the view only after every save call has returned without an exception.
                CloseView();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

		public void CancelConfiguration(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Restores only the network fields, writing them directly with no notification or
				// type-change handling; other edits stay until the next reload on show.
				_selectedRIOViewType = RIOViewType[(int)CommonConfig.Handle.SelectedRIOViewType];
				_serverIP =CommonConfig.Handle.WebServerIP;
				_userName = CommonConfig.Handle.SelectedRIOViewUserName;

				CloseView();
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// Config View를 숨긴다.
		/// </summary>
		private void CloseView()
		{
			try
			{
				// Reverts the selection to the saved service type first, so a type picked in the
				// view but never applied does not stay live.
				SetServerService();

				if (_view != null)
				{
					_view.Visibility = Visibility.Hidden;

					_uiBack();
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// 서버 연결 팝업 오픈
		/// </summary>
		/// <param name="message"></param>
		protected void ShowWaitDialog(string message)
		{
			try
			{
				if (message != this.ReadyComment)
				{
					this.ReadyComment = message;
				}

				if (_showWaitView == null)
				{
					_showWaitView = new ShowWaitView();
					// The wait window binds to this view model, so ReadyComment supplies its text;
					// an open window is reused and only its text is updated.
					_showWaitView.DataContext = this;
					_showWaitView.Owner = Application.Current.MainWindow;
					_showWaitView.Show();

					this.NotifyPropertyChanged("ReadyComment");
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		protected void CloseWaitDialog()
		{
			try
			{
				// Safe to call when no dialog is open; the reference is cleared so the next
				// ShowWaitDialog creates a new window.
				if (_showWaitView != null)
				{
					_showWaitView.Close();
					_showWaitView = null;
				}
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
		}

		/// <summary>
		/// Url 형태의 서버 정보가 들어 올 경우 IP 추출
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private string ValidIPAddress(string url)
		{
			string ownurl = url;
			try
			{
				if (!string.IsNullOrEmpty(url) && url.IndexOf("http://") >= 0)
				{
					if (url.IndexOf("http://") >= 0)
					{
						// The scheme is removed and the string is cut at the first "/", leaving
						// the host part.
						url = url.Remove(url.IndexOf("http://"), "http://".Length);
					}

					if (url.IndexOf("/") >= 0)
					{
						url = url.Remove(url.IndexOf("/"));
					}

					IPAddress address;

					// If the host parses as an IP address, ownurl keeps the original string,
					// scheme and path included; only a host name is resolved.
					IPAddress.TryParse(url, out address);

					if (address == null)
					{
						// DNS resolution of a host name; the first address returned becomes the
						// result. A lookup failure is logged and the original string is returned.
						IPAddress[] addresses = Dns.GetHostAddresses(url);

						if (addresses.Length > 0)
						{
							ownurl = addresses[0].ToString();
						}
						addresses = null;
					}
					address = null;
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}

			return ownurl;

		}

		public void SetCustomCaptureKey(object sender, KeyEventArgs e)
		{
			try
			{
				// Pressing the key already stored does nothing.
				if (!CustomCaptureKey.Equals(e.Key.ToString()))
				{
					switch (e.Key)
					{
						case Key.Insert:
						case Key.Delete:
						case Key.Back:
						case Key.Tab:
						case Key.Return:
						case Key.Escape:
						case Key.LWin:
						case Key.RWin:
						case Key.Apps:
						case Key.Space:
						case Key.Prior:
						case Key.Next:
						case Key.End:
						case Key.Home:
						case Key.System:
							// Editing, navigation, system and Windows keys clear the capture key,
							// which makes SaveConfiguration turn the feature off.
							CustomCaptureKey = string.Empty;
							break;
						// IME processing events are ignored, so the stored key stays as it was.
						case Key.ImeProcessed:
							break;
						case Key.Clear:
						case Key.ImeConvert:
						case Key.ImeNonConvert:
						case Key.ImeAccept:
						case Key.ImeModeChange:
						case Key.LineFeed:
						default:
							{
								// Any other key is stored by its Key enum name; for example, F8 is
								// stored as "F8".
								CustomCaptureKey = e.Key.ToString();
							}
							break;
					}
				}
			}
			catch (Exception exception)
			{
				LogWriter.WriteException(exception);
			}
		}

		public void ChangeNetworkCredential()
		{
			try
			{
				// Marks the credentials unverified so the view can require a new check before
				// applying.
				_networkVerify = false;
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}

			NotifyPropertyChanged("NetworkVerify");
			NotifyPropertyChanged("ServerIP");
		}

		public void CancelChangeNetworkCredential()
		{
			// The type setter may run RIOViewTypeChanged, which blanks the fields in client mode,
			// so the IP, user and password are restored after it; _view must be attached.
			SelectedRIOviewType = RIOViewType[(int)CommonConfig.Handle.SelectedRIOViewType];
			ServerIP = CommonConfig.Handle.WebServerIP;
			UserName = CommonConfig.Handle.SelectedRIOViewUserName;
			_view.Password = CommonConfig.Handle.SelectedRIOViewPassword;

			NetworkVerify = true;
		}

		public void ServerVerifyMethod()
		{
			try
			{
				if (_selectedRIOViewType.Value == RIOVIEWTYPE.RIOVIEWCLIENT)
				{
					// Client mode needs an address, a user name and a password before any
					// connection attempt.
					if (string.IsNullOrWhiteSpace(_serverIP) || string.IsNullOrWhiteSpace(_userName) || string.IsNullOrEmpty(_view.Password))
					{
						UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("Config_ServerConnectionInfo_Empty"), StringResource.Handle.FindResource("Common_Webservice"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
						return;
					}
				}

				_networkVerify = false;

				// Any previous worker is cancelled and its handlers detached, so a stale
				// completion is not handled.
				if (_serverBgWorker != null)
				{
					if (_serverBgWorker.IsBusy)
					{
						_serverBgWorker.CancelAsync();
					}

					_serverBgWorker.DoWork -= ServerVerifyThread_DoWork;
					_serverBgWorker.RunWorkerCompleted -= ServerVerifyThread_RunWorkerCompleted;

					_serverBgWorker.Dispose();
					_serverBgWorker = null;
				}

				ShowWaitDialog(StringResource.Handle.FindResource("WebService_try_Connecting"));

				if (_serverBgWorker == null)
				{
					_serverBgWorker = new BackgroundWorker();
					_serverBgWorker.WorkerSupportsCancellation = true;
					_serverBgWorker.DoWork += ServerVerifyThread_DoWork;
					_serverBgWorker.RunWorkerCompleted += ServerVerifyThread_RunWorkerCompleted;

					// The check runs off the UI thread while the wait dialog is shown.
					_serverBgWorker.RunWorkerAsync();
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void ServerVerifyThread_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// Normalizes the address in place on the worker thread, so the field may change to
				// a resolved address; the completion handler re-raises ServerIP.
				_serverIP = ValidIPAddress(_serverIP);

				if (_server == null)
				{
					_server = new ServerConnection();
				}

				_resultServerVerify = _server.ServerVerify(_selectedRIOViewType.Value, _serverIP, _userName, _view.Password);
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
				// An exception counts as a failed verify, so the completion handler shows the
				// connection error.
				_resultServerVerify = false;
			}
		}

		private void ServerVerifyThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{

				// Completion UI runs through the view's dispatcher, so _view must still be
				// attached.
				_view.Dispatcher.Invoke((Action)delegate()
				{
					CloseWaitDialog();

					if (!_resultServerVerify)
					{
						CloseWaitDialog();

						UtilMessageBox.EmergencyShowDialog(_server.ErrorMessage, StringResource.Handle.FindResource("Common_Webservice"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
						return;
					}

					if (MessageBoxResult.Yes == UtilMessageBox.EmergencyShowDialog(StringResource.Handle.FindResource("WebService_Verify_Succeed_1")
																		 + "\n" + StringResource.Handle.FindResource("WebService_Verify_Succeed_2")
																		 , StringResource.Handle.FindResource("Common_Webservice"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
					{
						// On success, the user chooses whether to store the new settings now.
						ServerApplyMethod();
					}
					else
					{
						// Declining restores the saved network fields and reconnects the shared
						// connection manager in server mode.
						SelectedRIOviewType = RIOViewType[(int)CommonConfig.Handle.SelectedRIOViewType];
						ServerIP = CommonConfig.Handle.WebServerIP;
						UserName = CommonConfig.Handle.SelectedRIOViewUserName;
						_view.Password = CommonConfig.Handle.SelectedRIOViewPassword;

                        UtilityModule.ServerConnectionManager.Handle.ServerVerify(true, RIOVIEWTYPE.RIOVIEWSERVER, null, null, null);
                    }
                });
			}
			catch (Exception ex)
			{
				LogWriter.WriteException(ex);
			}
			finally
			{
				// Raised even after a failure, because the worker may have rewritten ServerIP.
				NotifyPropertyChanged("NetworkVerify");
				NotifyPropertyChanged("ServerIP");
			}
		}

		private void ServerApplyMethod()
		{
			IConnector connector = DataConnector.Handle;

			try
			{
				// Stores the verified settings in CommonConfig; the web server and SQL server
				// addresses are both set to the same value.
				CommonConfig.Handle.SelectedServiceType = _selectedServerServiceType.Value;
				CommonConfig.Handle.SelectedRIOViewType = _selectedRIOViewType.Value;
				CommonConfig.Handle.WebServerIP = _serverIP;
				CommonConfig.Handle.SQLServerIP = _serverIP;
				CommonConfig.Handle.SelectedRIOViewUserName = _userName;
				CommonConfig.Handle.SelectedRIOViewPassword = _view.Password;

				_networkVerify = true;
				VolumeInformation[] volumeInformations = null;
				VolumeInformation findVolume = new VolumeInformation();
				findVolume.VolumeState = 1;
				findVolume.Port = -1;

                // The active volume is searched on the new connection; with no result,
                // _localVolume keeps its previous value.
                connector.SearchVolume(findVolume, ref volumeInformations);

				if (volumeInformations != null && volumeInformations.Length > 0)
				{
					_localVolume = volumeInformations[0];
					NotifyPropertyChanged("LocalPath");
				}

				// Upload mode is on when the new server is not the local host;
				// InitializeInstitution's download reads this flag.
				AdministratorConfig.Handle.IsUpload = !Utility.CheckLocalHost(_serverIP);
                if(!ServerConnectionManager.Handle.IsValid)
                    UtilityModule.ServerConnectionManager.Handle.ServerVerify(true, RIOVIEWTYPE.RIOVIEWSERVER, null, null, null);

                // Reloads the institution; it still depends on the constructor's verify result.
                InitializeInstitution();

				LogManager.WriteLog(LogClass.UTIL, LogSource.SMARTDENT, 32);

				UtilMessageBox.EmergencyShowDialog(string.Format("{0} {1}", StringResource.Handle.FindResource("WebServiceIP_Apply_Complete")
																		  , StringResource.Handle.FindResource("WebServiceIP_Apply_Complete_Restart"))
																		  , StringResource.Handle.FindResource("Common_Webservice"), MessageBoxButton.OK, MessageBoxImage.Information);

				// Raised last, after the settings are stored and the user has been told to
				// restart.
				if (_serverChangedEvent != null)
				{
					_serverChangedEvent();
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}

		}

		public void RIOViewTypeChanged()
		{
			try
			{
				// Switching to client mode clears the connection fields and requires a new verify;
				// _view must be attached for the password.
				if(_selectedRIOViewType.Value == RIOVIEWTYPE.RIOVIEWCLIENT)
				{
					NetworkVerify = false;
					ServerIP = string.Empty;
					UserName = string.Empty;
					_view.Password = string.Empty;
					IsClientMode = true;
				}
				else
				{
					// The server role uses a fixed loopback value, written to the field without a
					// ServerIP notification.
					_serverIP = "127.0.0.1";
					IsClientMode = false;
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}

		private void SaveServerInfo()
		{
			try
			{
				// Only the server role sets up the Windows share for SQLite.
				if (_selectedRIOViewType.Value == RIOVIEWTYPE.RIOVIEWSERVER)
				{
					WindowsShare.SharingSQLite();
				}
			}
			catch (Exception e)
			{
				LogWriter.WriteException(e);
			}
		}
		#endregion
		private void SetServerService()
		{
			_selectedServerServiceType = ServerServiceType.Where(p => p.Value == CommonConfig.Handle.SelectedServiceType).FirstOrDefault();

			// The enums are compared by numeric value. Example: SQLite is saved but Postgresql was
			// picked in the view; the live type differs, so the SQLite service is recreated.
			if ((int)_selectedServerServiceType.Value != (int)DataConnector.CurrentServiceType)
			{
				DataConnector.Instance.CreateService(_selectedServerServiceType.Value);
			}
		}
	}
}
