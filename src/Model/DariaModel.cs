/*
 * Holds the state the device view binds to: the current device's profiles and the selected one,
 * the on-board memory slots, the stored macros, the memory left and a popup. Setters raise
 * PropertyChanged with their property's name. Setting SelectedProfile makes the profile the
 * device's active one unless IsCallFromUI is false. While IsCallFromRemoveProfile is true, it does
 * nothing at all. Code that changes the selection itself must therefore clear IsCallFromUI first,
 * or the profile is activated again.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    public class DariaModel : ObservableObject
    {
        ObservableCollection<DariaProfile> getProfileList;
        DariaProfile selectedProfile;
        /// <summary>
        /// Starts true, so a selection made before anything clears it counts as coming from the UI
        /// and activates the profile.
        /// </summary>
        bool isCallFromUI = true;
        bool isCallFromRemoveProfile;
        /// <summary>
        /// Created here and never replaced, since the property has no setter; callers change its
        /// items instead.
        /// </summary>
        ObservableCollection<DariaOnBoardMemory> dariaOnBoardMemoryList = new ObservableCollection<DariaOnBoardMemory>();
        /// <summary>
        /// Unlike the slot list, this one can be replaced, which raises DariastoredMacrosList.
        /// </summary>
        ObservableCollection<DariaStoredMacros> dariastoredMacrosList = new ObservableCollection<DariaStoredMacros>();
        int availableMem;
        bool showPopup;
        string popupText;

        /* Loads the current device's profiles and selects its active one, without activating it again */
        public DariaModel()
        {
            // Throws if CurrentDevice has not been set; App sets it before the view is shown.
            long handle = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle;
            using (ProfileControllerClient profileControllerClient = new ProfileControllerClient())
            {
                // Each DariaProfile wraps the service's Profile and starts ProfileNameLocal from
                // its name.
                getProfileList = new ObservableCollection<DariaProfile>(profileControllerClient.GetByDeviceHandle(handle).Select(p => new DariaProfile() { DeviceProfile = p, ProfileNameLocal = p.Name }));
                Profile activeProfile = profileControllerClient.GetActiveProfileByDeviceHandle(handle);
                // Assigns the field, not the property, so the active profile is not set again and
                // no change is raised; null when no listed profile has the active profile's id.
                selectedProfile = getProfileList.FirstOrDefault(p => p.DeviceProfile.ProfileId == activeProfile.ProfileId);
            }
        }

        public ObservableCollection<DariaProfile> GetProfileList
        {
            get { return getProfileList; }
            set
            {
                getProfileList = value;
                OnPropertyChanged("GetProfileList");
            }
        }

        /// <summary>
        /// Ignored while a removed profile leaves the list. A profile chosen in the UI becomes the
        /// device's active profile; one set from code (IsCallFromUI false) does not.
        /// </summary>
        public DariaProfile SelectedProfile
        {
            get { return selectedProfile; }
            set
            {
                // A value set now is discarded: the field keeps its old profile and no change is
                // raised.
                if (IsCallFromRemoveProfile)
                {
                    return;
                }
                selectedProfile = value;
                // A null selection is stored but never sent to the service.
                if (IsCallFromUI && value != null)
                {
                    using (ProfileControllerClient profileControllerClient = new ProfileControllerClient())
                    {
                        profileControllerClient.SetActiveProfile(value.DeviceProfile);
                    }
                }
                // Raised after the service call, whether or not one was made.
                OnPropertyChanged("SelectedProfile");
            }
        }

        public bool IsCallFromUI
        {
            get { return isCallFromUI; }
            set
            {
                isCallFromUI = value;
                OnPropertyChanged("IsCallFromUI");
            }
        }

        public bool IsCallFromRemoveProfile
        {
            get { return isCallFromRemoveProfile; }
            set
            {
                isCallFromRemoveProfile = value;
                OnPropertyChanged("IsCallFromRemoveProfile");
            }
        }

        public ObservableCollection<DariaOnBoardMemory> DariaOnBoardMemoryList
        {
            get { return dariaOnBoardMemoryList; }
        }

        public ObservableCollection<DariaStoredMacros> DariastoredMacrosList
        {
            get { return dariastoredMacrosList; }
            set
            {
                dariastoredMacrosList = value;
                OnPropertyChanged("DariastoredMacrosList");
            }
        }

        public int AvailableMem
        {
            get { return availableMem; }
            set
            {
                availableMem = value;
                OnPropertyChanged("AvailableMem");
            }
        }

        /* The insufficient-memory popup */
        public bool ShowPopup
        {
            get { return showPopup; }
            set
            {
                showPopup = value;
                OnPropertyChanged("ShowPopup");
            }
        }

        public string PopupText
        {
            get { return popupText; }
            set
            {
                popupText = value;
                OnPropertyChanged("PopupText");
            }
        }
    }
}
