/*
 * At startup, records the first connected device as the shared current device, then shows a 900 by
 * 720 window hosting a DariaView resolved from a new Unity container.
 */
using System.Linq;
using System.Windows;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Unity;

namespace Ixtelin.Synapse3.Advanced
{
    public partial class App : Application
    {
        /* Shows the Daria view of the first connected device */
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            using (DeviceClient deviceClient = new DeviceClient())
            {
                // First throws when no device is connected.
                ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = deviceClient.GetConnectedDevices().First();
            }
            IUnityContainer container = new UnityContainer();
            new Window() { Title = "Advanced", Width = 900, Height = 720, Content = container.Resolve<DariaView>() }.Show();
        }
    }
}
