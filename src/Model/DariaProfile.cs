/*
 * Wraps a device service Profile for the view, with a locally editable name and drag state; each
 * setter raises PropertyChanged with its property's name.
 */
using Contract.Common;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    public class DariaProfile : ObservableObject
    {
        Profile deviceProfile;
        string profileNameLocal;
        string dragProfileLanguageKey;
        bool isDragged;

        /// <summary>
        /// Setting DeviceProfile raises only its own change, not ProfileNameLocal, so the two names
        /// can differ until ProfileNameLocal is set too.
        /// </summary>
        public Profile DeviceProfile
        {
            get { return deviceProfile; }
            set
            {
                deviceProfile = value;
                OnPropertyChanged("DeviceProfile");
            }
        }

        /// <summary>
        /// Starts as the profile's name in DariaModel; setting it does not change
        /// DeviceProfile.Name.
        /// </summary>
        public string ProfileNameLocal
        {
            get { return profileNameLocal; }
            set
            {
                profileNameLocal = value;
                OnPropertyChanged("ProfileNameLocal");
            }
        }

        /* The string table key of the text shown in place of a profile name */
        public string DragProfileLanguageKey
        {
            get { return dragProfileLanguageKey; }
            set
            {
                dragProfileLanguageKey = value;
                OnPropertyChanged("DragProfileLanguageKey");
            }
        }

        public bool IsDragged
        {
            get { return isDragged; }
            set
            {
                isDragged = value;
                OnPropertyChanged("IsDragged");
            }
        }
    }
}
