using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.BatteryIndicatorViewModel
{
    /* The battery indicator sub-panel */
    public class NewBatteryIndicatorViewModel : ObservableObject
    {
    }
}
