/*
 * Checks how the profile model selects and activates profiles, how an on-board memory slot is
 * stamped with the signed-in user's hash, which localized table supplies the drag hint, how device
 * images and resource folders are resolved, and when a macro counts as valid. Tests that need a
 * device first make it the shared settings' current device through UseDevice, and the models read
 * it from there. Because that settings object is one shared instance, the tests run one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.OnBoardMemLib;
using Contract.Common;
using Contract.MacroLib;
using Contract.OnBoardMemLib;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Model;
using Xunit;

// The tests share ApplicationSetting's one instance.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixtelin.Synapse3.Advanced.Tests
{
    public class DariaTests
    {
        /// <summary>
        /// Sets the device as the shared settings' current device before any model is built,
        /// because a model reads the device from there rather than taking it as an argument. Each
        /// test passes its own handle, so device state kept per handle by one test does not leak
        /// into another.
        /// </summary>
        static Device UseDevice(long handle)
        {
            DeviceInfo deviceInfo = new DeviceInfo() { Handle = handle, Product_ID = 153 };
            ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = deviceInfo;
            return deviceInfo.ConvertDevice();
        }

        [Fact]
        public void ModelOpensOnTheActiveProfileAndActivatesOnlyWhatTheUiChooses()
        {
            Device device = UseDevice(11);
            using (ProfileControllerClient client = new ProfileControllerClient())
            {
                // Adding a profile also makes it active: the next assertions expect the model to
                // open on it rather than on Default.
                Profile added = client.Add(device);
                DariaModel model = new DariaModel();
                Assert.Equal(new[] { "Default", added.Name }, model.GetProfileList.Select(p => p.ProfileNameLocal));
                Assert.Equal(added.ProfileId, model.SelectedProfile.DeviceProfile.ProfileId);

                DariaProfile first = model.GetProfileList[0];
                // With IsCallFromUI false, assigning SelectedProfile only moves the selection; the
                // device keeps the added profile active, as checked two lines on.
                model.IsCallFromUI = false;
                model.SelectedProfile = first;
                Assert.Same(first, model.SelectedProfile);
                Assert.Equal(added.ProfileId, client.GetActiveProfileByDeviceHandle(11).ProfileId);

                model.IsCallFromUI = true;
                // Selecting the second profile first makes the following assignment a real change,
                // so the UI path has to run and activate the first profile on the device.
                model.SelectedProfile = model.GetProfileList[1];
                model.SelectedProfile = first;
                Assert.Equal(first.DeviceProfile.ProfileId, client.GetActiveProfileByDeviceHandle(11).ProfileId);

                // With IsCallFromRemoveProfile set, the assignment is ignored entirely: neither
                // the selection nor the device's active profile moves.
                model.IsCallFromRemoveProfile = true;
                model.SelectedProfile = model.GetProfileList[1];
                Assert.Same(first, model.SelectedProfile);
                Assert.Equal(first.DeviceProfile.ProfileId, client.GetActiveProfileByDeviceHandle(11).ProfileId);
            }
        }

        [Fact]
        public async Task SlotBelongsOnlyToTheUserWhoseHashItHolds()
        {
            Device device = UseDevice(12);
            string loginId = await AccountsClient.Instance().GetIxtelinUserLoginId();
            using (ProfileControllerClient profiles = new ProfileControllerClient())
            using (OnBoardMemClient obm = new OnBoardMemClient())
            {
                // Slot 1 lies within the allowed 1..MaxProfiles range, and the result bits are not
                // checked; the call is only needed to write a slot that carries the user's hash.
                obm.AddProfile(device.Handle, new OnBoardMemSlot() { Index = 1, Profile = profiles.GetActiveProfileByDeviceHandle(device.Handle) });
                // Single holds because this handle's memory starts with no slots and only one was
                // added.
                string slotHash = obm.GetByDeviceHandle(device.Handle).OnBoardMemSlots.Single().IxtelinID;
                Assert.True(OnboardMemMD5.CompareHashes(OnboardMemMD5.GetHash(loginId), slotHash));
                Assert.False(OnboardMemMD5.CompareHashes(OnboardMemMD5.GetHash(loginId + "-other"), slotHash));
            }
            // Two hashes of an empty string are expected not to match, so an empty input never
            // counts as a match.
            Assert.False(OnboardMemMD5.CompareHashes(OnboardMemMD5.GetHash(""), OnboardMemMD5.GetHash("")));
            // Ties GetHash to a fixed expected digest for a known input, so any change to the
            // hashing or its text format fails here.
            Assert.True(OnboardMemMD5.CompareHashes(OnboardMemMD5.GetHash("password"), "5F9706BFAF87B74CDA08AE7B830DC6D0"));
        }

        [Theory]
        [InlineData("en-US", "Drag a profile here")]
        [InlineData("de-DE", "Profil hierher ziehen")]
        [InlineData("fr-FR", "Drag a profile here")]
        public void DragHereTextFollowsTheUiCulture(string culture, string expected)
        {
            ApplicationSetting setting = ApplicationSetting.GetApplicationSettingInstance();
            // The setter has to change what OthersDictionary holds: the same table yields German
            // for de-DE and English for fr-FR, so a culture without its own text falls back to the
            // English wording.
            setting.CurrentCulture = culture;
            // The table as DariaVM.AddDragHereText picks it.
            Dictionary<string, string> table = culture == "en-US" ? setting.EnglishDictionary : setting.OthersDictionary;
            Assert.Equal(expected, table["Drag_Here"]);
        }

        [Fact]
        public void ImagesComeFromTheDeviceResourcesOrItsEditionZero()
        {
            Assert.Equal("pack://application:,,,/Ixtelin.Synapse3_153_0.Resources;component/Images/153_0_0.png", ImageHelper.GetImagePath(new Device() { Product_ID = 153 }));
            Device otherEdition = new Device() { Product_ID = 153, Edition_ID = 2 };
            // Edition 2 is expected to come back as edition 0, which is why exactly one resource
            // folder is found for it below.
            ResourceHelper.GetDeviceDeatils(otherEdition, out uint prod, out uint edition);
            Assert.Equal((153u, 0u), (prod, edition));
            Assert.Single(ResourceHelper.GetResourceDirectory(otherEdition));
            // A product with no resources yields an empty result, not an exception.
            Assert.Empty(ResourceHelper.GetResourceDirectory(new Device() { Product_ID = 999 }));
        }

        [Fact]
        public void OnlyAMacroWithANameAndEventsIsValid()
        {
            Assert.True(UtilityFunctions.IsValid(new Macro() { Name = "Copy", Events = new List<string>() { "KeyDown" } }));
            // Only the Events list differs from the valid case, so an empty Events list alone
            // makes a named macro invalid.
            Assert.False(UtilityFunctions.IsValid(new Macro() { Name = "Copy", Events = new List<string>() }));
        }
    }
}
