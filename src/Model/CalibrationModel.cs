/*
 * An empty observable model; it only inherits property-change notification.
 */
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    public class CalibrationModel : ObservableObject
    {
    }
}
