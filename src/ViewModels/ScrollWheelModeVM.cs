/*
 * Holds no state; OnLoad and Unload only write a timestamped trace line naming the call.
 */
using Ixtelin.Synapse3.Logging;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.CommonVMs.ScrollWheelMode
{
    /* The scroll wheel mode sub-panel */
    public class ScrollWheelModeVM : ObservableObject
    {
        public void OnLoad()
        {
            RzLogger.WriteLine("ScrollWheelModeVM OnLoad Called");
        }

        public void Unload()
        {
            RzLogger.WriteLine("ScrollWheelModeVM Unload Called");
        }
    }
}
