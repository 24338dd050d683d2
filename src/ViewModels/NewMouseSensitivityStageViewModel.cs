/*
 * Load and unload hooks that only write a timestamped trace line saying they were called; the
 * class holds no state.
 */
using Ixtelin.Synapse3.Logging;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.NewMouseSensitivityViewModel
{
    /* The sensitivity stages sub-panel */
    public class NewMouseSensitivityStageViewModel : ObservableObject
    {
        public void OnLoad()
        {
            RzLogger.WriteLine("NewMouseSensitivityStageViewModel OnLoad Called");
        }

        public void UnLoad()
        {
            RzLogger.WriteLine("NewMouseSensitivityStageViewModel UnLoad Called");
        }
    }
}
