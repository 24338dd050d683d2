using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    /* One on-board memory slot as the view shows it */
    public class DariaOnBoardMemory : ObservableObject
    {
        string circleColor;
        int index;
        DariaProfile profile;
        bool profileAssigned;
        bool dropped;
        bool deletePressed;
        bool dropDownZone;
        bool isEnabled;
        bool slotBelongToActiveUser = true;

        public string CircleColor
        {
            get { return circleColor; }
            set
            {
                circleColor = value;
                OnPropertyChanged("CircleColor");
            }
        }

        public int Index
        {
            get { return index; }
            set
            {
                index = value;
                OnPropertyChanged("Index");
            }
        }

        public DariaProfile Profile
        {
            get { return profile; }
            set
            {
                profile = value;
                OnPropertyChanged("Profile");
            }
        }

        public bool ProfileAssigned
        {
            get { return profileAssigned; }
            set
            {
                profileAssigned = value;
                OnPropertyChanged("ProfileAssigned");
            }
        }

        /* A drop onto the filled slot waits for overwrite or cancel */
        public bool Dropped
        {
            get { return dropped; }
            set
            {
                dropped = value;
                OnPropertyChanged("Dropped");
            }
        }

        /* The slot's delete waits for confirm or cancel */
        public bool DeletePressed
        {
            get { return deletePressed; }
            set
            {
                deletePressed = value;
                OnPropertyChanged("DeletePressed");
            }
        }

        /* The slot is highlighted as the drop target under the cursor */
        public bool DropDownZone
        {
            get { return dropDownZone; }
            set
            {
                dropDownZone = value;
                OnPropertyChanged("DropDownZone");
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /* The slot was written by the signed-in user, or is empty */
        public bool SlotBelongToActiveUser
        {
            get { return slotBelongToActiveUser; }
            set
            {
                slotBelongToActiveUser = value;
                OnPropertyChanged("SlotBelongToActiveUser");
            }
        }
    }
}
