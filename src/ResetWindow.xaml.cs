/*
 * Confirming asks the on-board memory service for the current device's slots, deletes each by its
 * index, and closes with DialogResult true, which makes the owning DariaView reload its on-board
 * memory.
 */
using System.Windows;
using Contract.OnBoardMemLib;
using Ixtelin.Synapse3.Common;

namespace Ixtelin.Synapse3.Advanced
{
    public partial class ResetWindow : Window
    {
        public ResetWindow()
        {
            InitializeComponent();
        }

        /* Deletes every stored slot of the current device */
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            long handle = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle;
            using (OnBoardMemClient obmClient = new OnBoardMemClient())
            {
                foreach (OnBoardMemSlot slot in obmClient.GetByDeviceHandle(handle).OnBoardMemSlots)
                {
                    obmClient.DeleteProfile(handle, slot.Index);
                }
            }
            // Setting DialogResult closes the dialog; it is reached only if no delete throws.
            DialogResult = true;
        }
    }
}
