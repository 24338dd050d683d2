/*
 * Builds the pack URI of a device's product image, taking product and edition from ResourceHelper,
 * so a device whose edition ships no resource assembly uses edition 0's.
 */
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public static class ImageHelper
    {
        /* The product image in the device's resource assembly, e.g. pack://application:,,,/Ixtelin.Synapse3_153_0.Resources;component/Images/153_0_0.png */
        public static string GetImagePath(Device device)
        {
            ResourceHelper.GetDeviceDeatils(device, out uint prod, out uint edition);
            return $"pack://application:,,,/Ixtelin.Synapse3_{prod}_{edition}.Resources;component/Images/{prod}_{edition}_{device.Layout}.png";
        }
    }
}
