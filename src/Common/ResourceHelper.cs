using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public static class ResourceHelper
    {
        /* The ids whose resource assembly holds the device's images: its own, or edition 0 of its product where its edition ships none */
        public static void GetDeviceDeatils(Device device, out uint prod, out uint edition)
        {
            prod = device.Product_ID;
            edition = File.Exists(ResourceAssemblyPath(prod, device.Edition_ID)) ? device.Edition_ID : 0;
        }

        /* The resource assembly files of those ids found beside the program; empty when none */
        public static IEnumerable<string> GetResourceDirectory(Device device)
        {
            GetDeviceDeatils(device, out uint prod, out uint edition);
            string path = ResourceAssemblyPath(prod, edition);
            return File.Exists(path) ? new[] { path } : new string[0];
        }

        public static bool ResourceImageExist(Uri uri)
        {
            try
            {
                return Application.GetResourceStream(uri) != null;
            }
            catch (IOException)
            {
                return false;
            }
        }

        static string ResourceAssemblyPath(uint prod, uint edition)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Ixtelin.Synapse3_{prod}_{edition}.Resources.dll");
        }
    }
}
