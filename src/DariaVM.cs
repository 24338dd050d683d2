/*
 * Backs a device's profile page: it keeps the profile list, the on-board memory slot list and the
 * stored-macro list of a DariaModel in step with the device clients, and lets profiles be dragged
 * onto slots. The constructor builds the commands, sets the product images and starts
 * InitializeOBM in the background, which fills the slot list on the UI dispatcher. Drop either
 * writes a profile straight into an empty slot or, for an occupied slot, keeps the drop in the
 * dropInfo field until OverwriteCommand or CancelCommand consumes it. After each profile or slot
 * change, UpdateStoredMacrosList and UpdateOnBoardMemorySlotsInfo re-read the device; neither is
 * awaited. The busy-animation CheckBox found by name in the main control is shown before device
 * work, and only DuplicateProfile hides it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LightingStudio.WPF.DragDrop;
using Ixtelin.Synapse3.Model;
using Ixtelin.Synapse3.ViewModelCommon;
using Unity;
using Contract.Common;
using Contract.MappingsLib;
using Contract.OnBoardMemLib;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.CommonVMs.ScrollWheelMode;
using Ixtelin.Synapse3.NewMouseSensitivityViewModel;
using Ixtelin.Synapse3.CalibrationVM;
using Ixtelin.Synapse3.Logging;
using Contract.MacroLib;
using Common.OnBoardMemLib;
using Ixtelin.Synapse3.BatteryIndicatorViewModel;

namespace Ixtelin.Synapse3.Advanced.ViewModel
{
    /// <summary>
    /// Serves as the binding source for the profile page and as the drag-drop target for its slot
    /// list; the slots are matched by their Index, not by object identity.
    /// </summary>
    public class DariaVM : ObservableObject, IDropTarget
    {
        #region DariaModel Definition
        /// <summary>
        /// Backing model: the profile list, the selected profile, the slot list, the macro list,
        /// the available memory figure and the popup all live here, and most properties below
        /// forward to it.
        /// </summary>
        DariaModel objDaria;
        AccountsClient _accounts;
        /// <summary>
        /// Pending drop onto an occupied slot, set by Drop and cleared by Overwrite or
        /// CancelOverwrite; while it is null, Overwrite does nothing.
        /// </summary>
        IDropInfo dropInfo = null;
        /// <summary>
        /// Starts at 4 and is replaced by the device's MaxProfiles in InitializeOBM. Slot loops run
        /// from 0 up to and including this value, so the default gives indexes 0 to 4, five
        /// entries.
        /// </summary>
        public int MaxObmProfiles { get; internal set; } = 4;
        /// <summary>
        /// While true, EditProfile skips the rename but still re-sorts the list and clears the
        /// flag.
        /// </summary>
        bool isEscapeKey;
        bool updateBindings;
        /// <summary>
        /// Cleared while an overwrite waits for confirmation, and set back by Overwrite and
        /// CancelOverwrite.
        /// </summary>
        bool isDraggingEnabled;
        /// <summary>
        /// Label shown in empty slots; it must be filled by AddDragHereText before any slot is
        /// built.
        /// </summary>
        string Dragheretext;
        /// <summary>
        /// Searched by name for the busy-animation CheckBox; every use checks it for null first.
        /// </summary>
        UserControl DariaMainControl;
        /// <summary>
        /// Hash of the logged-in user's id, compared with each slot's owner id to set
        /// SlotBelongToActiveUser; it stays null until InitializeOBM has fetched the id.
        /// </summary>
        string currentUserIxtelinIDHash;
        /// <summary>
        /// Shape whose fill shows the colour of the slot that holds the selected profile; the
        /// SetMemoryIconColor overloads skip the update when it is null.
        /// </summary>
        Path memoryIcon;

        #region Test Program for image Object
        /// <summary>
        /// Initial image paths; the constructor replaces both with paths built from the current
        /// device.
        /// </summary>
        private string productImageSourcePath = "pack://application:,,,/Ixtelin.Synapse3_153_0.Resources;component/Images/153_0_0.png";
        private string bottomButtonImageSourcePath = "pack://application:,,,/Ixtelin.Synapse3_153_0.Resources;component/Images/153_0_0_BottomButton.png";
        #endregion
        #endregion


        #region Constructor
        /// <summary>
        /// The order matters: AddDragHereText runs before InitializeOBM because empty slots take
        /// their label from Dragheretext, and the commands exist before the view binds to them.
        /// </summary>
        public DariaVM(UserControl control, Path memoryIcon, IUnityContainer container)
        {
            this.DariaMainControl = control;
            this.memoryIcon = memoryIcon;
            objDaria = new DariaModel();
            // The instance is kept in _accounts, while InitializeOBM calls
            // AccountsClient.Instance() again on its own.
            _accounts = AccountsClient.Instance();
            // Both child view models come from the container rather than being created here, so
            // the container's registration decides their lifetime.
            calibrationViewModel = container.Resolve<CalibrationVM.CalibrationVM>();
            batteryViewModel = container.Resolve<NewBatteryIndicatorViewModel>();
            AddDragHereText();
            dropInfo = null;
            updateBindings = false;
            isDraggingEnabled = true;
            objCalibration = new CalibrationModel();

            CreateAddProfileCommand();
            CreateDeleteProfileCommand();
            CreateEditProfileCommand();
            CreateDuplicateProfileCommand();
            CreateCancelCommand();
            CreateOverwriteCommand();
            CreateDeleteButtonPressedCommand();
            CreateCancelDeleteCommandCommand();
            CreateDeleteOnBoardProfileCommand();
            CreateOpenResetWindowCommand();

            // The converted device feeds both image lookups. The bottom-button path falls back to
            // the device's own product and edition ids when no better resource is found.
            var device = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.ConvertDevice();
            ProductImageSourcePath = ImageHelper.GetImagePath(device);
            BottomButtonImageSourcePath = GetButtomButtonImagePath(device);
            // Not awaited: the constructor returns at once, so the slot list and user hash are
            // empty or null until InitializeOBM completes on its own.
            Task.Run(async () =>
            {
                await InitializeOBM();
            });
        }
        #endregion

        /// <summary>
        /// Set true by AddProfile and DuplicateProfile; nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool IsProfileAdded { get; set; }

        #region Properties..

        /// <summary>
        /// Raises the change notice on every set, even with the same value, so each Drop, Overwrite
        /// or delete that sets it to true notifies again.
        /// </summary>
        public bool UpdateBindings
        {
            get { return updateBindings; }
            set
            {
                this.updateBindings = value;
                OnPropertyChanged("UpdateBindings");
            }
        }

        public bool IsDraggingEnabled
        {
            get { return this.isDraggingEnabled; }
            set
            {
                this.isDraggingEnabled = value;
                OnPropertyChanged("IsDraggingEnabled");
            }
        }

        /// <summary>
        /// Exposes the whole model so the view can bind to its slot list, macro list, memory figure
        /// and popup directly.
        /// </summary>
        public DariaModel GetDaria
        {
            get { return objDaria; }
            set
            {
                objDaria = value;
                OnPropertyChanged("GetDaria");
            }
        }

        /* Holds Profile list in the collection */
        public ObservableCollection<DariaProfile> GetProfileList
        {
            // Each read with at least one profile builds a new collection sorted by
            // ProfileNameLocal. Changes to that copy do not reach the model's list, but the items
            // are the same objects. When the list is empty, the model's own collection is
            // returned.
            get
            {
                if (objDaria.GetProfileList.Count > 0) // Profile list is sorted while returning the list;
                {
                    // For example, profiles named "Zeta" and "Alpha" come back as Alpha, Zeta,
                    // with a string comparison in the current culture.
                    return new ObservableCollection<DariaProfile>(objDaria.GetProfileList.OrderBy(o => o.ProfileNameLocal));
                }
                return objDaria.GetProfileList;
            }
            set
            {
                // A reference comparison: assigning a freshly sorted collection always passes,
                // while assigning the model's own collection back does nothing and raises no
                // notice.
                if (objDaria.GetProfileList != value) //Checking the condition as it is giving StackOverflow Exception
                {
                    objDaria.GetProfileList = value;
                    OnPropertyChanged("GetProfileList");
                }
            }
        }

        /// <summary>
        /// Changing the selection also starts a macro-list refresh and a background slot refresh;
        /// neither is awaited, so they may finish after the setter returns.
        /// </summary>
        public DariaProfile SelectedProfile
        {
            get { return objDaria.SelectedProfile; }
            set
            {
                if (objDaria.SelectedProfile != value)
                {
                    objDaria.SelectedProfile = value;
                    OnPropertyChanged("SelectedProfile");
                    // Index 0 of the slot list mirrors the selected profile, and
                    // UpdateOnBoardMemorySlotsInfo rewrites that entry from the new selection.
                    UpdateStoredMacrosList();
                    UpdateOnBoardMemorySlotsInfo();
                }
            }
        }

        /* Set IsEscapeKey flag */
        public bool IsEscapeKey
        {
            // Only a real change raises the notice, so setting the same value twice notifies once.
            get { return isEscapeKey; }
            set
            {
                if (isEscapeKey != value)
                {
                    isEscapeKey = value;
                    OnPropertyChanged("IsEscapeKey");
                }
            }
        }

        /* Set GetCalibration model ]  */
        public CalibrationModel GetSetCalibrationModel
        {
            // The constructor creates the calibration model; only this setter replaces it.
            get
            {
                return objCalibration;
            }
            set
            {
                if (objCalibration != value)
                {
                    objCalibration = value;
                    OnPropertyChanged("GetSetCalibrationModel");
                }
            }
        }

        #endregion
        #region Command Function Declaration

        public ICommand OpenResetWindowCommand { get; internal set; }
        /// <summary>
        /// The command passes its parameter through, but OpenResetWindow ignores it and only raises
        /// the shared reset-window event.
        /// </summary>
        private void CreateOpenResetWindowCommand()
        {
            this.OpenResetWindowCommand = new RelayCommand(
                (n) => OpenResetWindow(n)
            );
        }
        private void OpenResetWindow(object obj)
        {
            UtilityFunctions.RaiseOpenResetWindowEvent();
        }

        public ICommand AddProfileCommand
        {
            get;
            internal set;
        }
        /// <summary>
        /// Each Create method wraps one handler in a RelayCommand; all of them run from the
        /// constructor before the view can bind.
        /// </summary>
        private void CreateAddProfileCommand()
        {
            AddProfileCommand = new RelayCommand((n) => AddProfile(n));
        }

        public ICommand DeleteProfileCommand
        {
            get;
            internal set;
        }
        private void CreateDeleteProfileCommand()
        {
            DeleteProfileCommand = new RelayCommand((n) => DeleteProfile(n));
        }

        public ICommand EditProfileCommand
        {
            get;
            internal set;
        }
        private void CreateEditProfileCommand()
        {
            EditProfileCommand = new RelayCommand((n) => EditProfile(n));
        }

        public ICommand DeleteOnBoardProfileCommand
        {
            get;
            internal set;
        }
        private void CreateDeleteOnBoardProfileCommand()
        {
            DeleteOnBoardProfileCommand = new RelayCommand((n) => DeleteOnBoardProfile(n));
        }

        public ICommand CancelCommand
        {
            get;
            internal set;
        }
        private void CreateCancelCommand()
        {
            CancelCommand = new RelayCommand((n) => CancelOverwrite(n));
        }
        /// <summary>
        /// Reverses what Drop did for an occupied slot: clears the slot's Dropped flag, drops the
        /// pending drop and re-enables dragging. The parameter must be the DariaOnBoardMemory slot.
        /// </summary>
        private void CancelOverwrite(object obj)
        {
            (obj as DariaOnBoardMemory).Dropped = false;
            dropInfo = null;
            IsDraggingEnabled = true;
        }

        public ICommand OverwriteCommand
        {
            get;
            internal set;
        }
        private void CreateOverwriteCommand()
        {
            OverwriteCommand = new RelayCommand((n) => Overwrite(n));
        }

        public ICommand DeleteButtonPressedCommand
        {
            get;
            internal set;
        }
        private void CreateDeleteButtonPressedCommand()
        {
            DeleteButtonPressedCommand = new RelayCommand((n) => DeleteButtonPressed(n));
        }
        /// <summary>
        /// Marks the slot as waiting for delete confirmation. CancelDelete clears the mark, and
        /// DeleteOnBoardProfile clears it once its attempt ends, whether or not the delete
        /// succeeded.
        /// </summary>
        private void DeleteButtonPressed(object obj)
        {
            (obj as DariaOnBoardMemory).DeletePressed = true;
        }

        public ICommand CancelDeleteCommand
        {
            get;
            internal set;
        }
        private void CreateCancelDeleteCommandCommand()
        {
            CancelDeleteCommand = new RelayCommand((n) => CancelDelete(n));
        }
        private void CancelDelete(object obj)
        {
            (obj as DariaOnBoardMemory).DeletePressed = false;
        }

        public ICommand DuplicateProfileCommand
        {
            get;
            internal set;
        }
        private void CreateDuplicateProfileCommand()
        {
            DuplicateProfileCommand = new RelayCommand((n) => DuplicateProfile(n));
        }
        #endregion

        #region TIP
        /// <summary>
        /// The sensitivity and scroll-wheel child view models are created lazily by the Load
        /// methods and set to null by Unload.
        /// </summary>
        private NewMouseSensitivityStageViewModel m_SensitivityStageViewModel;
        private CalibrationVM.CalibrationVM calibrationViewModel;
        private CalibrationModel objCalibration;
        /// <summary>
        /// Resolved from the container in the constructor; the setter notifies only on a real
        /// change.
        /// </summary>
        public NewBatteryIndicatorViewModel BatteryViewModel
        {
            get { return batteryViewModel; }
            set
            {
                if (batteryViewModel != value)
                {
                    batteryViewModel = value;
                    OnPropertyChanged("BatteryViewModel");
                }
            }
        }
        private NewBatteryIndicatorViewModel batteryViewModel;

        private ScrollWheelModeVM scrollWheelModeViewModel;

        public CalibrationVM.CalibrationVM CalibrationViewModel
        {
            get { return calibrationViewModel; }
            set
            {
                if (calibrationViewModel != value)
                {
                    calibrationViewModel = value;
                    OnPropertyChanged("CalibrationViewModel");
                }
            }
        }

        /// <summary>
        /// The setter notifies on every assignment, including the null set by Unload.
        /// </summary>
        public NewMouseSensitivityStageViewModel SensitivityStageViewModel
        {
            get
            {
                return m_SensitivityStageViewModel;
            }
            set
            {
                m_SensitivityStageViewModel = value;
                OnPropertyChanged("SensitivityStageViewModel");
            }
        }

        public ScrollWheelModeVM ScrollWheelModeViewModel
        {
            get
            {
                return scrollWheelModeViewModel;
            }
            set
            {
                scrollWheelModeViewModel = value;
                OnPropertyChanged("ScrollWheelModeViewModel");
            }
        }

        /// <summary>
        /// The first call creates the child view model, and later calls reload the existing one;
        /// after Unload the field is null, so the next call creates a new instance instead of
        /// calling OnLoad.
        /// </summary>
        public void LoadNewMouseSensitivityStage()
        {
            if (SensitivityStageViewModel == null)
            {
                SensitivityStageViewModel = new NewMouseSensitivityStageViewModel();
            }
            else
            {
                SensitivityStageViewModel.OnLoad();
            }
        }
        /// <summary>
        /// Same create-or-reload pattern as LoadNewMouseSensitivityStage, and Unload resets it the
        /// same way.
        /// </summary>
        public void LoadScrollWheelMode()
        {
            if (ScrollWheelModeViewModel == null)
            {
                ScrollWheelModeViewModel = new ScrollWheelModeVM();
            }
            else
            {
                ScrollWheelModeViewModel.OnLoad();
            }
        }

        /// <summary>
        /// Each child is unloaded before its reference is cleared, so its own cleanup runs while it
        /// is still reachable; both setters then notify the view of null.
        /// </summary>
        public void Unload()
        {
            if (ScrollWheelModeViewModel != null)
            {
                ScrollWheelModeViewModel.Unload();
            }
            ScrollWheelModeViewModel = null;
            if (SensitivityStageViewModel != null)
            {
                SensitivityStageViewModel.UnLoad();
            }
            SensitivityStageViewModel = null;
        }


        #region Test Program for image Properties
        /// <summary>
        /// Replaced in the constructor with ImageHelper's path for the current device.
        /// </summary>
        public string ProductImageSourcePath
        {
            get
            {
                return productImageSourcePath;
            }
            set
            {
                productImageSourcePath = value;
                OnPropertyChanged("ProductImageSourcePath");
            }
        }

        /// <summary>
        /// Replaced in the constructor with the result of GetButtomButtonImagePath.
        /// </summary>
        public string BottomButtonImageSourcePath
        {
            get
            {
                return bottomButtonImageSourcePath;
            }
            set
            {
                bottomButtonImageSourcePath = value;
                OnPropertyChanged("BottomButtonImageSourcePath");
            }
        }
        #endregion
        #endregion
        /* To Holds image  or text drop box while dragging */

        public void AddDragHereText()
        {

            // The "en-US" culture reads the English dictionary, and any other culture reads the
            // other dictionary. First throws InvalidOperationException when the "Drag_Here" key is
            // absent, so the constructor fails too.
            if (ApplicationSetting.GetApplicationSettingInstance().CurrentCulture == "en-US")
            {
                Dragheretext = ApplicationSetting.GetApplicationSettingInstance().EnglishDictionary.Where(x => x.Key == "Drag_Here").First().Value;
            }
            else
            {
                Dragheretext = ApplicationSetting.GetApplicationSettingInstance().OthersDictionary.Where(x => x.Key == "Drag_Here").First().Value;
            }
        }

        /// <summary>
        /// Hashes the login id first, then rebuilds the slot list on the dispatcher. The lambda is
        /// an async Action, so the awaited dispatcher operation ends at the lambda's first await;
        /// the returned Task can complete before the slots are built.
        /// </summary>
        public async Task InitializeOBM()
        {
            RzLogger.WriteLine("DariaVM InitializeOBM Called");
            string userRzeID = await AccountsClient.Instance().GetIxtelinUserLoginId();
            // Every slot's owner id is compared with this hash, here and in
            // UpdateOnBoardMemorySlotsInfo, to decide which slots the current user may drag from
            // or drop onto.
            currentUserIxtelinIDHash = OnboardMemMD5.GetHash(userRzeID);
            await Application.Current.Dispatcher.BeginInvoke(new Action(async () => {
                IsDraggingEnabled = true;
                var deviceInfo = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                // Runs on the UI thread, so the slot collection bound to the view is cleared and
                // filled there.
                using (OnBoardMemClient obm = new OnBoardMemClient())
                {
                    OnBoardMem _obmemory = await obm.GetByDeviceHandleAsync(deviceInfo.Handle);
                    if (_obmemory != null)
                    {
                        
                        // The list is only cleared once the device has returned memory info; on
                        // null the earlier slots stay as they were.
                        GetDaria.DariaOnBoardMemoryList.Clear();
                        this.MaxObmProfiles = _obmemory.MaxProfiles;
                        // Rounds half away from zero before the int conversion; for example, 42.5
                        // becomes 43 and 42.4 becomes 42.
                        GetDaria.AvailableMem = Convert.ToInt32(Math.Round(Convert.ToDecimal(_obmemory.AvailableMemory), MidpointRounding.AwayFromZero));
                        // The bound is inclusive: with MaxProfiles 4 this builds indexes 0 to 4.
                        // The colour table is indexed by i, so it needs MaxObmProfiles + 1
                        // entries.
                        for (int i = 0; i <= MaxObmProfiles; i++)
                        {
                            // Index 0 always starts disabled, so DropItemValidation rejects it
                            // both as a source and as a target.
                            DariaOnBoardMemory dariaOnBoardMemory = new DariaOnBoardMemory() { CircleColor = UtilityFunctions.onBoardMemSlotColorsForFiveSlot[i], Index = i, Dropped = false, DeletePressed = false, DropDownZone = false, IsEnabled = (i == 0) ? false : true };
                            // Find returns null when the device has no stored slot with this
                            // index, which sends the entry to the empty branch.
                            var item = _obmemory.OnBoardMemSlots.Find(s => s.Index == i);
                            if ((i != 0) && (item != null))
                            {
                                dariaOnBoardMemory.Profile = new DariaProfile() { DeviceProfile = item.Profile, ProfileNameLocal = item.Profile.Name };
                                dariaOnBoardMemory.ProfileAssigned = true;
                                // Ownership comes from comparing the current user's hash with the
                                // slot's stored owner id.
                                dariaOnBoardMemory.SlotBelongToActiveUser = OnboardMemMD5.CompareHashes(currentUserIxtelinIDHash, item.IxtelinID);
                            }
                            else
                            {
                                // Index 0 shows the selected profile, or null names while nothing
                                // is selected yet; other empty indexes show the placeholder with a
                                // blank Profile. The ownership flag keeps DariaOnBoardMemory's
                                // starting value here.
                                dariaOnBoardMemory.Profile = new DariaProfile() { DeviceProfile = (i == 0) ? SelectedProfile?.DeviceProfile : new Profile(), ProfileNameLocal = (i == 0) ? SelectedProfile?.ProfileNameLocal : Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                                dariaOnBoardMemory.ProfileAssigned = false;
                            }
                            GetDaria.DariaOnBoardMemoryList.Add(dariaOnBoardMemory);
                        }
                    }
                }
                // Runs after the slots are built, because the memory figure depends on whether any
                // slot has a profile assigned.
                await UpdateStoredMacrosList();
                RzLogger.WriteLine("DariaVM InitializeOBM Completed");
            }));
        }
        /// <summary>
        /// Re-reads every slot from the device on a pool thread and updates the existing entries in
        /// place. No entries are added or removed, so an index that InitializeOBM has not built yet
        /// is skipped.
        /// </summary>
        public void UpdateOnBoardMemorySlotsInfo()
        {
            Task.Run(() =>
            {
                RzLogger.WriteLine("DariaVM UpdateOnBoardMemorySlotsInfo Called");
                DeviceInfo deviceInfo = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                using (OnBoardMemClient obm = new OnBoardMemClient())
                {
                    // Reads MaxObmProfiles as set by InitializeOBM, or the default 4 if it has not
                    // run yet.
                    for (int i = 0; i <= MaxObmProfiles; i++)
                    {
                        // The list is rebuilt on the UI thread, so it is searched there too.
                        DariaOnBoardMemory dariaOnBoardMemory = Application.Current.Dispatcher.Invoke(() => GetDaria.DariaOnBoardMemoryList.FirstOrDefault(o => o.Index == i));
                        if (dariaOnBoardMemory != null)
                        {
                            OnBoardMemSlot onBoardMemSlot = new OnBoardMemSlot() { Index = i };
                            // The i != 0 test comes first, so index 0 never queries the device and
                            // always takes the else branch that mirrors the selected profile.
                            if ((i != 0) && obm.GetProfile(deviceInfo.Handle, ref onBoardMemSlot))
                            {
                                // The entry's properties are set from this pool thread, not
                                // through the dispatcher.
                                dariaOnBoardMemory.Profile = new DariaProfile() { DeviceProfile = onBoardMemSlot.Profile, ProfileNameLocal = onBoardMemSlot.Profile.Name };
                                dariaOnBoardMemory.ProfileAssigned = true;
                                dariaOnBoardMemory.SlotBelongToActiveUser = OnboardMemMD5.CompareHashes(currentUserIxtelinIDHash, onBoardMemSlot.IxtelinID);
                            }
                            else
                            {
                                dariaOnBoardMemory.Profile = new DariaProfile() { DeviceProfile = (i == 0) ? SelectedProfile?.DeviceProfile : new Profile(), ProfileNameLocal = (i == 0) ? SelectedProfile?.ProfileNameLocal : Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                                dariaOnBoardMemory.ProfileAssigned = false;
                                // Empty slots are marked as the current user's, so
                                // DropItemValidation lets them accept drops.
                                dariaOnBoardMemory.SlotBelongToActiveUser = true;
                            }
                        }
                    }
                }
                RzLogger.WriteLine("DariaVM UpdateOnBoardMemorySlotsInfo Completed");
            });
        }

        /// <summary>
        /// Starts from a budget of 100 and subtracts the size of each macro already on the device,
        /// merging them into entries with their profile names. It then lists mapped stored macros
        /// that are not on the device and are larger than what is left. Both results are published
        /// together at the end.
        /// </summary>
        public async Task UpdateStoredMacrosList()
        {
            RzLogger.WriteLine("DariaVM UpdateStoredMacrosList called");
            ObservableCollection<DariaStoredMacros> storedMacrosList = new ObservableCollection<DariaStoredMacros>();
            Device device = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.ConvertDevice();
            using (MacroClient macroClient = new MacroClient())
            {
                using (OnBoardMemClient obmClient = new OnBoardMemClient())
                {
                    // Nothing clamps the budget, so if the macro sizes add up to more than 100 it
                    // goes below zero.
                    int availableMem = 100;
                    List<OnBoardMacro> obmMacros = await obmClient.GetOnBoardMacroProfileListAsync(device);
                    if (obmMacros != null)
                    {
                        foreach (OnBoardMacro obmMacro in obmMacros)
                        {
                            // A macro whose Guid no longer resolves in the macro library is
                            // skipped: it is not listed and its size is not subtracted.
                            Macro macro = macroClient.Get(obmMacro.Guid);
                            if (macro != null)
                            {
                                var size = obmClient.GetMacroSize(device.Handle, macro);
                                // Entries are found by the on-board name but store macro.Name. For
                                // example, two on-board macros both named "Fire", of sizes 10 and
                                // 15, share one entry with RequiredMem 15, while the budget falls
                                // to 75.
                                var dariaStoredMacros = storedMacrosList.FirstOrDefault(x => x.MacroName == obmMacro.Name);
                                if (dariaStoredMacros == null)
                                {
                                    dariaStoredMacros = new DariaStoredMacros();
                                    storedMacrosList.Add(dariaStoredMacros);
                                }
                                dariaStoredMacros.IsSupported = true;
                                dariaStoredMacros.MacroName = macro.Name;
                                dariaStoredMacros.RequiredMem = size;
                                availableMem -= size;
                                foreach (OnBoardProfile item in obmMacro.OnBoardProfiles)
                                {
                                    // Keeps each profile name once per entry, even if several
                                    // on-board profiles with the same name use the macro.
                                    if (!dariaStoredMacros.ProfileNames.Contains(item.Name))
                                    {
                                        dariaStoredMacros.ProfileNames.Add(item.Name);
                                    }
                                }
                            }
                        }
                    }
                    // When nothing was subtracted but a slot holds a profile, 1 is taken off. For
                    // example, no macros and one filled slot gives 99, so the figure differs from
                    // a device with empty slots.
                    if (availableMem == 100)
                    {
                        if (GetDaria.DariaOnBoardMemoryList.FirstOrDefault(d => d.ProfileAssigned == true) != null)
                        {
                            availableMem -= 1;
                        }
                    }
                    using (MappingClient mappingClient = new MappingClient())
                    {
                        Mappings mappings = mappingClient.GetByDeviceHandle(device.Handle);
                        if (mappings != null)
                        {
                            foreach (Mapping mapping in mappings.MappingList)
                            {
                                if (mapping.MappingGroup == MappingGroup.StoredMacros)
                                {
                                    // Macros already on the device were counted in the first pass,
                                    // so only mapped macros not yet stored are checked against the
                                    // budget.
                                    if (!obmClient.HasMacro(device.Handle, mapping.MacroGroup.Id))
                                    {
                                        Macro macro = macroClient.Get(mapping.MacroGroup.Id);
                                        if (macro != null)
                                        {
                                            if (UtilityFunctions.IsValid(macro))
                                            {
                                                var size = obmClient.GetMacroSize(device.Handle, macro);
                                                // Only macros that do not fit are listed, marked
                                                // unsupported. With 20 left, a macro of size 30 is
                                                // listed and one of size 15 is not.
                                                if (size > availableMem)
                                                {
                                                    DariaStoredMacros store = new DariaStoredMacros { IsSupported = false, MacroName = macro.Name, RequiredMem = size };
                                                    storedMacrosList.Add(store);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The figure and the list are built locally and published together, so
                    // refreshes that overlap do not reset or add to each other's.
                    GetDaria.AvailableMem = availableMem;
                    GetDaria.DariastoredMacrosList = storedMacrosList;
                }
            }
            RzLogger.WriteLine("DariaVM UpdateStoredMacrosList Completed");
        }

        /// <summary>
        /// Only bit value 8 of the AddProfile result is checked here; callers test bits 1 and 2
        /// themselves. For example, a result of 9 blocks the slot update and still shows this
        /// popup.
        /// </summary>
        public void ShowErrorMessage(int iResults, Profile profile)
        {
            if ((iResults & 8) != 0)
            {
                objDaria.ShowPopup = true;
                objDaria.PopupText = profile.Name + " contains macros that are not stored on-board due to insufficient memory.";
            }
        }

        #region IDropTarget
        /// <summary>
        /// Clears every slot's highlight, then highlights at most one valid target. A dragged
        /// profile is marked first and unmarked again when the target fails validation; exceptions
        /// are logged and swallowed so they do not reach the drag-drop handler.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            try
            {
                if (dropInfo.Data is DariaProfile)
                {
                    ((DariaProfile)dropInfo.Data).IsDragged = true;
                }
                // Clearing all highlights on each move means that a slot the pointer has left
                // stops being highlighted.
                foreach (DariaOnBoardMemory item in GetDaria.DariaOnBoardMemoryList)
                {
                    item.DropDownZone = false;
                }
                // When validation fails, Effects is left unchanged and no slot is highlighted.
                if (DropItemValidation(dropInfo))
                {
                    dropInfo.Effects = System.Windows.DragDropEffects.Move;
                    (dropInfo.TargetItem as DariaOnBoardMemory).DropDownZone = true;
                }
                else
                {
                    if (dropInfo.Data is DariaProfile)
                    {
                        ((DariaProfile)dropInfo.Data).IsDragged = false;
                    }
                }
            }
            catch (Exception e)
            {
                RzLogger.WriteLine("DariaVM DragOver Exception Occured: Message= " + e.Message);
            }
        }

        /// <summary>
        /// Accepts two cases. A list profile can go onto an enabled slot owned by the user. A
        /// slot's assigned profile can move to a different slot when both slots are owned by the
        /// user and enabled. Index 0 starts disabled, and Drop and Overwrite disable each slot they
        /// fill, so those slots fail both cases.
        /// </summary>
        public bool DropItemValidation(IDropInfo dropInfo)
        {
            if (dropInfo.Data is DariaProfile && dropInfo.TargetItem is DariaOnBoardMemory && (dropInfo.TargetItem as DariaOnBoardMemory).SlotBelongToActiveUser == true && (dropInfo.TargetItem as DariaOnBoardMemory).IsEnabled == true)
            {
                return true;
            }
            // The source and target are compared by reference, so dropping a slot onto itself is
            // rejected.
            if (dropInfo.Data is DariaOnBoardMemory && dropInfo.TargetItem is DariaOnBoardMemory && (dropInfo.Data as DariaOnBoardMemory).ProfileAssigned == true
                && (dropInfo.Data as DariaOnBoardMemory) != (dropInfo.TargetItem as DariaOnBoardMemory) && (dropInfo.Data as DariaOnBoardMemory).SlotBelongToActiveUser == true &&
                (dropInfo.TargetItem as DariaOnBoardMemory).SlotBelongToActiveUser == true && (dropInfo.Data as DariaOnBoardMemory).IsEnabled == true && (dropInfo.TargetItem as DariaOnBoardMemory).IsEnabled == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a default path from the device's own ids, then prefers a path built from the ids
        /// that ResourceHelper resolves, but only when a resource directory exists and that image
        /// is found.
        /// </summary>
        public string GetButtomButtonImagePath(Device device)
        {
            // ExampleImages: pack://application:,,,/Ixtelin.Synapse3_153_0.Resources;component/Images/153_0_0_BottomButton.png
            //                pack://application:,,,/Ixtelin.Synapse3_144_0.Resources;component/Images/144_0_0_BottomButton.png
            //                pack://application:,,,/Ixtelin.Synapse3_145_0.Resources;component/Images/145_0_0_BottomButton.png
            string defaultImagePath = $"pack://application:,,,/Ixtelin.Synapse3_{device.Product_ID}_{device.Edition_ID}.Resources;component/Images/{device.Product_ID}_{device.Edition_ID}_{device.Layout}_BottomButton.png";
            
            // The IDs returned here may differ from the device's own: an edition that ships no
            // images uses edition 0 of its product, for both the assembly and the image name.
            ResourceHelper.GetDeviceDeatils(device, out uint prod, out uint edition);

            var importSource = ResourceHelper.GetResourceDirectory(device); // Check if PID EID folder exist
            // With no resource directory entries, the default path is returned without checking
            // that its image exists.
            if(importSource.Any())
            {
                string resourceImagePath = $"pack://application:,,,/Ixtelin.Synapse3_{prod}_{edition}.Resources;component/Images/{prod}_{edition}_{device.Layout}_BottomButton.png";
                if (ResourceHelper.ResourceImageExist(new Uri(resourceImagePath)))
                {
                    return resourceImagePath;
                }
            }
            return defaultImagePath;
        }

        /// <summary>
        /// Resets IsDragged on every profile even when the drop is rejected. An occupied target is
        /// parked as a pending overwrite; an empty target is written on the device and updated
        /// locally only when result bits 1 and 2 are both clear.
        /// </summary>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            // The getter may return a sorted copy, but it holds the same profile objects, so the
            // reset reaches the model's items.
            foreach (DariaProfile item in GetDaria.GetProfileList)
            {
                item.IsDragged = false;
            }
            if (!DropItemValidation(dropInfo))
            {
                return;
            }
            // Looks up the model's own slot with the target's Index, so the updates below reach
            // the bound entry.
            DariaOnBoardMemory dariaOnBoardMemory = GetDaria.DariaOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.TargetItem as DariaOnBoardMemory).Index);
            dariaOnBoardMemory.DropDownZone = false;
            // An occupied slot is not written yet: the drop is stored, the slot shows its Dropped
            // state and dragging stays off until Overwrite or CancelOverwrite runs.
            if (dariaOnBoardMemory.ProfileAssigned == true)
            {
                this.dropInfo = dropInfo;
                dariaOnBoardMemory.Dropped = true;
                IsDraggingEnabled = false;
            }
            else
            {
                if (DariaMainControl != null)
                {
                    CheckBox busyAnimation = (CheckBox)this.DariaMainControl.FindName("customizeTabBusyAnimation");
                    if (busyAnimation != null)
                    {
                        busyAnimation.Visibility = Visibility.Visible;
                    }
                }
                if (dropInfo.Data is DariaProfile)
                {
                    DeviceInfo deviceInfo = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                    using (OnBoardMemClient obmclient = new OnBoardMemClient())
                    {
                        DariaProfile selectedProfile = dropInfo.Data as DariaProfile;
                        OnBoardMemSlot onBoardMemSlot = new OnBoardMemSlot() { Profile = selectedProfile.DeviceProfile, Index = dariaOnBoardMemory.Index };
                        // The returned flags decide the outcome. For example, a result of 8 still
                        // updates the slot and then shows the memory popup, while 1 or 2 leaves
                        // the slot unchanged.
                        int iResults = obmclient.AddProfile(deviceInfo.Handle, onBoardMemSlot);
                        int outOfSpaceErrorr = iResults & 1;
                        int notSupportedError = iResults & 2;
                        if (outOfSpaceErrorr == 0 && notSupportedError == 0)
                        {
                            dariaOnBoardMemory.Profile = selectedProfile;
                            dariaOnBoardMemory.ProfileAssigned = true;
                            // A slot filled by a drop is disabled, so DropItemValidation rejects
                            // it as a target or source afterwards.
                            dariaOnBoardMemory.IsEnabled = false;
                            // The memory icon only changes when the dropped profile is the one
                            // currently selected. Targets are never index 0, so the index lookup
                            // stays in range.
                            if (selectedProfile.DeviceProfile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                            {
                                SetMemoryIconColor(onBoardMemSlot.Index);
                            }

                            // Each add, overwrite, move, on-board delete and slotted rename
                            // records the affected profile id in this shared collection.
                            UtilityFunctions.OBMProcessingProfilesIds.Add(dariaOnBoardMemory.Profile.DeviceProfile.ProfileId);
                            // Not awaited; the macro list and memory figure update when it
                            // finishes.
                            UpdateStoredMacrosList();
                        }
                        ShowErrorMessage(iResults, onBoardMemSlot.Profile);
                    }
                }
                else if (dropInfo.Data is DariaOnBoardMemory)
                {
                    DeviceInfo deviceInfo = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                    using (OnBoardMemClient obmclient = new OnBoardMemClient())
                    {
                        // The source slot is looked up in the model's list by Index, like the
                        // target.
                        DariaOnBoardMemory sDariaOnBoardMemory = GetDaria.DariaOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.Data as DariaOnBoardMemory).Index);
                        OnBoardMemSlot onBoardMemSlot = new OnBoardMemSlot() { Profile = sDariaOnBoardMemory.Profile.DeviceProfile, Index = dariaOnBoardMemory.Index };
                        int iResults = obmclient.AddProfile(deviceInfo.Handle, onBoardMemSlot);
                        int outOfSpaceErrorr = iResults & 1;
                        int notSupportedError = iResults & 2;
                        if (outOfSpaceErrorr == 0 && notSupportedError == 0)
                        {
                            dariaOnBoardMemory.Profile = sDariaOnBoardMemory.Profile;
                            dariaOnBoardMemory.ProfileAssigned = true;
                            dariaOnBoardMemory.IsEnabled = false;
                            if (sDariaOnBoardMemory.Profile.DeviceProfile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                            {
                                SetMemoryIconColor(onBoardMemSlot.Index);
                            }

                            UtilityFunctions.OBMProcessingProfilesIds.Add(dariaOnBoardMemory.Profile.DeviceProfile.ProfileId);
                            // The source is deleted only after the target add succeeded, so a
                            // failed add leaves the source slot intact. A failed delete leaves the
                            // profile showing in both slots.
                            if (obmclient.DeleteProfile(deviceInfo.Handle, sDariaOnBoardMemory.Index))
                            {
                                // The cleared source gets a placeholder profile with no
                                // DeviceProfile and only the drag-here label.
                                sDariaOnBoardMemory.Profile = new DariaProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                                sDariaOnBoardMemory.ProfileAssigned = false;
                            }
                            UpdateStoredMacrosList();
                        }
                        ShowErrorMessage(iResults, onBoardMemSlot.Profile);
                    }
                }
                // Set only when a slot was written; the pending-overwrite branch returns without
                // notifying.
                UpdateBindings = true;
            }
        }




        #endregion



        /// <summary>
        /// The parameter must be the slot, and it is matched by Index. The device delete runs
        /// first, and only when it succeeds is the icon recoloured and the slot reset to the
        /// placeholder; the pressed state is cleared either way.
        /// </summary>
        private void DeleteOnBoardProfile(object obj)
        {
            RzLogger.WriteLine("DariaVM DeleteOnBoardProfile Called");
            if (DariaMainControl != null)
            {
                CheckBox busyAnimation = (CheckBox)this.DariaMainControl.FindName("customizeTabBusyAnimation");
                if (busyAnimation != null)
                {
                    busyAnimation.Visibility = Visibility.Visible;
                }
            }
            DariaOnBoardMemory dariaOnBoardMemory = GetDaria.DariaOnBoardMemoryList.FirstOrDefault(d => d.Index == (obj as DariaOnBoardMemory).Index);
            DeviceInfo deviceInfo = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
            using (OnBoardMemClient obmclient = new OnBoardMemClient())
            {
                if (obmclient.DeleteProfile(deviceInfo.Handle, dariaOnBoardMemory.Index))
                {
                    // The icon is recoloured after the device delete, so GetSlotIndex no longer
                    // sees this slot. It gives the colour of another slot holding the profile, or
                    // the battery brush when none does.
                    if (dariaOnBoardMemory.Profile.DeviceProfile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                    {
                        SetMemoryIconColor(dariaOnBoardMemory.Profile.DeviceProfile);
                    }

                    // The id is recorded before the slot's profile is replaced, since the
                    // placeholder that follows has no DeviceProfile.
                    UtilityFunctions.OBMProcessingProfilesIds.Add(dariaOnBoardMemory.Profile.DeviceProfile.ProfileId);
                    dariaOnBoardMemory.Profile = new DariaProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                    dariaOnBoardMemory.ProfileAssigned = false;
                    UpdateStoredMacrosList();
                }
                dariaOnBoardMemory.DeletePressed = false;
                UpdateBindings = true;
            }
            RzLogger.WriteLine("DariaVM DeleteOnBoardProfile Completed");
        }

        /// <summary>
        /// The colour table is zero-based for slots from 1 upward, so slot 1 uses entry 0; the
        /// index must be at least 1. This overload sets the fill without the dispatcher.
        /// </summary>
        private void SetMemoryIconColor(int index)
        {
            if (memoryIcon != null)
            {
                memoryIcon.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(UtilityFunctions.onBoardMemSlotColors[index - 1]));
            }
        }

        /// <summary>
        /// Asks the device which slot holds the profile. A result of -1, meaning no memory info,
        /// leaves the icon alone; 0, meaning no slot, uses the "solidBatteryFill" resource; any
        /// other slot uses its colour. The fill is set through the dispatcher, so callers may be on
        /// any thread.
        /// </summary>
        public void SetMemoryIconColor(Profile profile)
        {
            int slotIndex = GetSlotIndex(profile);
            if (slotIndex != -1 && memoryIcon != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (slotIndex == 0)
                    {
                        memoryIcon.Fill = Application.Current.TryFindResource("solidBatteryFill") as Brush;
                    }
                    else
                    {
                        memoryIcon.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(UtilityFunctions.onBoardMemSlotColors[slotIndex - 1]));
                    }
                });
            }
        }

        /// <summary>
        /// Returns the Index of the first device slot whose profile id matches, 0 when none match
        /// and -1 when the device returns no memory info.
        /// </summary>
        private int GetSlotIndex(Profile profile)
        {
            using (OnBoardMemClient client = new OnBoardMemClient())
            {
                OnBoardMem obm = client.GetByDeviceHandle(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle);
                if (obm != null)
                {
                    foreach (var slot in obm.OnBoardMemSlots)
                    {
                        if (slot.Profile.ProfileId == profile.ProfileId)
                        {
                            return slot.Index;
                        }
                    }
                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Consumes the pending drop: it empties the target on the device first and then writes the
        /// new profile. If the delete fails, ProfileAssigned stays true, so the add is skipped and
        /// only the macro refresh and the Dropped reset run.
        /// </summary>
        private void Overwrite(object obj)
        {
            if (dropInfo != null)
            {
                if (DariaMainControl != null)
                {
                    CheckBox busyAnimation = (CheckBox)this.DariaMainControl.FindName("customizeTabBusyAnimation");
                    if (busyAnimation != null)
                    {
                        busyAnimation.Visibility = Visibility.Visible;
                    }
                }
                // Dragging is re-enabled as soon as the overwrite starts, before any device call.
                IsDraggingEnabled = true;
                if (dropInfo.Data is DariaProfile)
                {
                    DariaOnBoardMemory DropedOnBoardMemory = GetDaria.DariaOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.TargetItem as DariaOnBoardMemory).Index);
                    DeviceInfo deviceInfo = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                    using (OnBoardMemClient obmclient = new OnBoardMemClient())
                    {
                        Profile profile = null;
                        // The old profile is kept in profile only when the device delete
                        // succeeded, and the icon logic below depends on that.
                        if (DropedOnBoardMemory.ProfileAssigned && obmclient.DeleteProfile(deviceInfo.Handle, DropedOnBoardMemory.Index))
                        {
                            profile = DropedOnBoardMemory.Profile.DeviceProfile;
                            DropedOnBoardMemory.Profile = new DariaProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                            DropedOnBoardMemory.ProfileAssigned = false;
                        }
                        if (!DropedOnBoardMemory.ProfileAssigned)
                        {
                            DariaProfile selectedProfile = dropInfo.Data as DariaProfile;
                            OnBoardMemSlot onBoardMemSlot = new OnBoardMemSlot() { Profile = selectedProfile.DeviceProfile, Index = DropedOnBoardMemory.Index };
                            int iResults = obmclient.AddProfile(deviceInfo.Handle, onBoardMemSlot);
                            int outOfSpaceErrorr = iResults & 1;
                            int notSupportedError = iResults & 2;
                            if (outOfSpaceErrorr == 0 && notSupportedError == 0)
                            {
                                DropedOnBoardMemory.Profile = selectedProfile;
                                DropedOnBoardMemory.ProfileAssigned = true;
                                DropedOnBoardMemory.IsEnabled = false;

                                // For example, if slot 2 held A and B is dropped while A is
                                // selected, the third branch recolours the icon by looking A up on
                                // the device. Re-dropping the same unselected profile changes
                                // nothing.
                                if (profile != null && (profile.ProfileId == selectedProfile.DeviceProfile.ProfileId && profile.ProfileId != GetDaria.SelectedProfile.DeviceProfile.ProfileId))
                                {
                                    // Do nothing
                                }
                                else
                                {
                                    // This branch and the next act the same way: whenever the new
                                    // profile is the selected one, the icon takes the target
                                    // slot's colour.
                                    if (profile != null && profile.ProfileId == selectedProfile.DeviceProfile.ProfileId && selectedProfile.DeviceProfile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                                    {
                                        SetMemoryIconColor(onBoardMemSlot.Index);
                                    }
                                    else if (selectedProfile.DeviceProfile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                                    {
                                        SetMemoryIconColor(onBoardMemSlot.Index);
                                    }
                                    else if (profile != null && profile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                                    {
                                        SetMemoryIconColor(profile);
                                    }
                                }
                                UtilityFunctions.OBMProcessingProfilesIds.Add(DropedOnBoardMemory.Profile.DeviceProfile.ProfileId);
                            }
                            // Called even when the add failed, so the memory popup can still show.
                            ShowErrorMessage(iResults, onBoardMemSlot.Profile);
                        }
                        UpdateStoredMacrosList();
                    }
                    DropedOnBoardMemory.Dropped = false;
                }
                else if (dropInfo.Data is DariaOnBoardMemory)
                {
                    // Moves a profile from one slot to another over an occupied target. The steps
                    // are the same as for a list profile, but the source slot is deleted
                    // afterwards.
                    DariaOnBoardMemory DropedOnBoardMemory = GetDaria.DariaOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.TargetItem as DariaOnBoardMemory).Index);
                    DeviceInfo deviceInfo = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                    using (OnBoardMemClient obmclient = new OnBoardMemClient())
                    {
                        Profile profile = null;
                        if (DropedOnBoardMemory.ProfileAssigned && obmclient.DeleteProfile(deviceInfo.Handle, DropedOnBoardMemory.Index))
                        {
                            profile = DropedOnBoardMemory.Profile.DeviceProfile;
                            DropedOnBoardMemory.Profile = new DariaProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                            DropedOnBoardMemory.ProfileAssigned = false;
                        }
                        if (!DropedOnBoardMemory.ProfileAssigned)
                        {
                            DariaOnBoardMemory selectedOnBoardMemory = dropInfo.Data as DariaOnBoardMemory;
                            OnBoardMemSlot onBoardMemSlot = new OnBoardMemSlot() { Profile = selectedOnBoardMemory.Profile.DeviceProfile, Index = DropedOnBoardMemory.Index };
                            int iResults = obmclient.AddProfile(deviceInfo.Handle, onBoardMemSlot);
                            int outOfSpaceErrorr = iResults & 1;
                            int notSupportedError = iResults & 2;
                            if (outOfSpaceErrorr == 0 && notSupportedError == 0)
                            {
                                DropedOnBoardMemory.Profile = selectedOnBoardMemory.Profile;
                                DropedOnBoardMemory.ProfileAssigned = true;
                                DropedOnBoardMemory.IsEnabled = false;

                                if (profile != null && (profile.ProfileId == selectedOnBoardMemory.Profile.DeviceProfile.ProfileId && profile.ProfileId != GetDaria.SelectedProfile.DeviceProfile.ProfileId))
                                {
                                    // Do no thing
                                }
                                else
                                {
                                    if (profile != null && profile.ProfileId == selectedOnBoardMemory.Profile.DeviceProfile.ProfileId && selectedOnBoardMemory.Profile.DeviceProfile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                                    {
                                        SetMemoryIconColor(onBoardMemSlot.Index);
                                    }
                                    else if (selectedOnBoardMemory.Profile.DeviceProfile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                                    {
                                        SetMemoryIconColor(onBoardMemSlot.Index);
                                    }
                                    else if (profile != null && profile.ProfileId == GetDaria.SelectedProfile.DeviceProfile.ProfileId)
                                    {
                                        SetMemoryIconColor(profile);
                                    }
                                }
                                UtilityFunctions.OBMProcessingProfilesIds.Add(DropedOnBoardMemory.Profile.DeviceProfile.ProfileId);
                                // The source is only emptied after the target add succeeded, so a
                                // failed add leaves the profile in its source slot.
                                if (obmclient.DeleteProfile(deviceInfo.Handle, selectedOnBoardMemory.Index))
                                {
                                    selectedOnBoardMemory.Profile = new DariaProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                                    selectedOnBoardMemory.ProfileAssigned = false;
                                }
                            }
                            ShowErrorMessage(iResults, onBoardMemSlot.Profile);
                        }
                        UpdateStoredMacrosList();
                        DropedOnBoardMemory.Dropped = false;
                    }
                }
                // Clearing the pending drop here means a second Overwrite call without a new drop
                // does nothing.
                dropInfo = null;
                UpdateBindings = true;
            }
        }

        /*Add Profile*/
        private void AddProfile(object obj)
        {
            // Runs on a pool thread; UI objects and the model's list are changed only inside
            // dispatcher invokes. The list is re-sorted and published at the end, whether or not a
            // profile was added.
            Task.Factory.StartNew(() =>
            {
                if (DariaMainControl != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CheckBox busyAnimation = (CheckBox)this.DariaMainControl.FindName("customizeTabBusyAnimation");
                        if (busyAnimation != null)
                        {
                            busyAnimation.Visibility = Visibility.Visible;
                        }
                    });
                }
                Device device = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.ConvertDevice();
                using (ProfileControllerClient profileContollerClient = new ProfileControllerClient())
                {
                    Profile profile = profileContollerClient.Add(device);
                    if (profile.Name != "")
                    {
                        IsProfileAdded = true;
                        UtilityFunctions.OBMProcessingProfilesIds.Add(profile.ProfileId);
                        DariaProfile selectedProfile = new DariaProfile() { DeviceProfile = profile, ProfileNameLocal = profile.Name };
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            objDaria.GetProfileList.Add(selectedProfile);
                            // IsCallFromUI is false exactly while the selection is set, and then
                            // set to true rather than to its earlier value.
                            objDaria.IsCallFromUI = false;
                            SelectedProfile = selectedProfile;
                            objDaria.IsCallFromUI = true;
                        });
                        // Neither refresh is awaited; both run alongside the re-sort below.
                        UpdateStoredMacrosList();
                        UpdateOnBoardMemorySlotsInfo();
                    }
                }
                // Assigns a new collection, so the reference check in the setter always passes and
                // the view is notified.
                GetProfileList = new ObservableCollection<DariaProfile>(objDaria.GetProfileList.OrderBy(o => o.ProfileNameLocal));
            });
        }
        /* Delete Profile*/
        private void DeleteProfile(object obj)
        {
            // Deletes the selected profile through the profile controller. On success, it removes
            // the profile from the list on the UI thread, selects the device's active profile if
            // it is listed, refreshes the slots and macros, and publishes a re-sorted list.
            Task.Factory.StartNew(() =>
            {
                if (DariaMainControl != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CheckBox busyAnimation = (CheckBox)this.DariaMainControl.FindName("customizeTabBusyAnimation");
                        if (busyAnimation != null)
                        {
                            busyAnimation.Visibility = Visibility.Visible;
                        }
                    });
                }
                using (ProfileControllerClient profileContollerClient = new ProfileControllerClient())
                {
                    // The selection is captured before the delete, so the same object is deleted
                    // and removed even if the selection changes meanwhile.
                    DariaProfile spToBeDeleted = this.SelectedProfile;
                    if (profileContollerClient.Delete(spToBeDeleted.DeviceProfile) == true)
                    {
                        DeviceInfo deviceInfo = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                        Profile activeProfile = profileContollerClient.GetActiveProfileByDeviceHandle(deviceInfo.Handle);
                        // Dispatcher.Invoke is synchronous, so IsCallFromRemoveProfile is true for
                        // the whole removal and false again right after.
                        objDaria.IsCallFromRemoveProfile = true;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            objDaria.GetProfileList.Remove(spToBeDeleted);
                        });
                        objDaria.IsCallFromRemoveProfile = false;
                        if (activeProfile.Name != "")
                        {
                            // The active profile is matched by ProfileId. If it is not in the
                            // list, the selection is left as it is.
                            DariaProfile sp = objDaria.GetProfileList.FirstOrDefault(p => p.DeviceProfile.ProfileId == activeProfile.ProfileId);
                            if (sp != null)
                            {
                                objDaria.IsCallFromUI = false;
                                this.SelectedProfile = sp;
                                objDaria.IsCallFromUI = true;
                            }
                        }
                        UpdateOnBoardMemorySlotsInfo();
                        UpdateStoredMacrosList();
                        // The getter already returns a sorted copy; sorting it again and assigning
                        // it publishes a new collection to the view.
                        GetProfileList = new ObservableCollection<DariaProfile>(GetProfileList.OrderBy(o => o.ProfileNameLocal).ToList());
                    }
                }
            });
        }
        /* Edit Profile*/
        private void EditProfile(object obj)
        {
            // The parameter must be a string; it is trimmed first, so "  Work " is saved as
            // "Work". A name that is blank after trimming only clears IsEscapeKey.
            string profileName = (obj as String).Trim();
            if (profileName == "")
            {
                this.IsEscapeKey = false;
                return;
            }
            // A pending Escape skips the rename, but the re-sort and the flag reset at the end
            // still run.
            if (IsEscapeKey == false)
            {
                /*To Not allow same name in list*/
                if (this.GetProfileList.Where(p => p.DeviceProfile.Name.Equals(profileName)).Count() > 0)
                {
                    this.IsEscapeKey = false;
                    return;
                }
                if (DariaMainControl != null)
                {
                    CheckBox busyAnimation = (CheckBox)this.DariaMainControl.FindName("customizeTabBusyAnimation");
                    // The busy animation only shows when the selected profile sits in a slot,
                    // since only then does the rename touch on-board memory.
                    if (busyAnimation != null && GetDaria.DariaOnBoardMemoryList.FirstOrDefault(o => o.Profile.DeviceProfile.ProfileId == SelectedProfile.DeviceProfile.ProfileId) != null)
                    {
                        busyAnimation.Visibility = Visibility.Visible;
                    }
                }
                DariaProfile selectedDariaProfile = this.SelectedProfile;
                using (ProfileControllerClient profileContollerClient = new ProfileControllerClient())
                {
                    string previousName = selectedDariaProfile.DeviceProfile.Name;
                    // The new name is put on the device profile before Rename is called, and the
                    // previous name is restored when Rename fails.
                    selectedDariaProfile.DeviceProfile.Name = profileName;
                    if (profileContollerClient.Rename(selectedDariaProfile.DeviceProfile) == true)
                    {
                        selectedDariaProfile.ProfileNameLocal = profileName;
                        // Only a profile held in a slot is recorded for on-board processing after
                        // a rename.
                        if (GetDaria.DariaOnBoardMemoryList.FirstOrDefault(o => o.Profile.DeviceProfile.ProfileId == SelectedProfile.DeviceProfile.ProfileId) != null)
                        {
                            UtilityFunctions.OBMProcessingProfilesIds.Add(selectedDariaProfile.DeviceProfile.ProfileId);
                        }
                        for (int i = 0; i < GetProfileList.Count; i++)
                        {
                            if (selectedDariaProfile.DeviceProfile.ProfileId == GetProfileList[i].DeviceProfile.ProfileId)
                            {
                                GetProfileList[i] = selectedDariaProfile;
                                break;
                            }
                        }
                        UpdateStoredMacrosList();
                        UpdateOnBoardMemorySlotsInfo();
                    }
                    else
                    {
                        selectedDariaProfile.DeviceProfile.Name = previousName;
                    }
                }
            }
            // Re-publishing the sorted list moves a renamed entry to its new place; this also runs
            // after a skipped or failed rename.
            GetProfileList = new ObservableCollection<DariaProfile>(GetProfileList.OrderBy(o => o.ProfileNameLocal).ToList());
            this.IsEscapeKey = false;
        }

        /// <summary>
        /// Copies the selected profile on a pool thread, adds the copy to the list and selects it,
        /// then refreshes and re-sorts. The finally block hides the busy animation on every exit,
        /// including the early return and exceptions.
        /// </summary>
        private void DuplicateProfile(object obj)
        {
            Task.Factory.StartNew(() =>
            {
                // Declared outside the try so the finally block can hide the same CheckBox that
                // the dispatcher call found.
                CheckBox busyAnimation = null;
                try
                {
                    if (DariaMainControl != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            busyAnimation = (CheckBox)this.DariaMainControl.FindName("customizeTabBusyAnimation");
                            if (busyAnimation != null)
                            {
                                busyAnimation.Visibility = Visibility.Visible;
                            }
                        });
                       
                    }
                    // Read from the pool thread; a selection without a DeviceProfile ends the task
                    // here, and the finally block still hides the animation.
                    Profile profile = this.SelectedProfile.DeviceProfile;
                    if (profile == null)
                    {
                        return;
                    }
                    using (ProfileControllerClient profileContollerClient = new ProfileControllerClient())
                    {
                        // The duplicate is added and selected without checking its name, unlike
                        // AddProfile.
                        Profile newProfile = profileContollerClient.Duplicate(profile);
                        IsProfileAdded = true;
                        DariaProfile selectedProfile = new DariaProfile() { DeviceProfile = newProfile, ProfileNameLocal = newProfile.Name };
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            objDaria.GetProfileList.Add(selectedProfile);
                            // Same IsCallFromUI handling as AddProfile: false only while the
                            // selection is set, and true afterwards.
                            objDaria.IsCallFromUI = false;
                            SelectedProfile = selectedProfile;
                            objDaria.IsCallFromUI = true;
                        });
                        UpdateStoredMacrosList();
                        UpdateOnBoardMemorySlotsInfo();
                        GetProfileList = new ObservableCollection<DariaProfile>(objDaria.GetProfileList.OrderBy(o => o.ProfileNameLocal));
                    }
                }
                finally
                {
                    // The hide runs through the dispatcher because the finally block runs on the
                    // pool thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (busyAnimation != null)
                        {
                            busyAnimation.Visibility = Visibility.Hidden;
                        }
                    });
                }
            });
        }
    }
}
