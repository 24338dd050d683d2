/*
 * One macro stored in on-board memory as the view shows it: its name, the memory it needs, whether
 * it fits, and the stored profiles that use it.
 */
using System.Collections.Generic;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    public class DariaStoredMacros : ObservableObject
    {
        bool isSupported;
        string macroName;
        int requiredMem;

        /* false for a macro that does not fit in the memory left */
        public bool IsSupported
        {
            get { return isSupported; }
            set
            {
                isSupported = value;
                OnPropertyChanged("IsSupported");
            }
        }

        public string MacroName
        {
            get { return macroName; }
            set
            {
                macroName = value;
                OnPropertyChanged("MacroName");
            }
        }

        /// <summary>
        /// RequiredMem and IsSupported are set independently; nothing here compares the size with
        /// the memory left.
        /// </summary>
        public int RequiredMem
        {
            get { return requiredMem; }
            set
            {
                requiredMem = value;
                OnPropertyChanged("RequiredMem");
            }
        }

        /* The stored profiles that use the macro */
        public List<string> ProfileNames { get; } = new List<string>();
    }
}
