using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.CalibrationVM
{
    /* The calibration sub-panel */
    public class CalibrationVM : ObservableObject
    {
    }
}
