// Stand-in for the device service's common contract (devices, profiles) and for the sign-in service.
// The mouse is not here: DeviceClient reports one, and every client keeps its state in memory
// through DeviceService, so nothing reaches a real device or account.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Contract.Common
{
    public class Profile
    {
        public Guid ProfileId { get; set; }
        public string Name { get; set; }

        internal Profile Copy()
        {
            return new Profile() { ProfileId = ProfileId, Name = Name };
        }
    }

    public class Device
    {
        public long Handle { get; set; }
        public uint Product_ID { get; set; }
        public uint Edition_ID { get; set; }
        public uint Layout { get; set; }
    }

    public class DeviceInfo
    {
        public long Handle { get; set; }
        public uint Product_ID { get; set; }
        public uint Edition_ID { get; set; }
        public uint Layout { get; set; }

        public Device ConvertDevice()
        {
            return new Device() { Handle = Handle, Product_ID = Product_ID, Edition_ID = Edition_ID, Layout = Layout };
        }
    }

    /* Every service client is disposed after use; the stand-ins hold no connection. */
    public abstract class ServiceClient : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DeviceClient : ServiceClient
    {
        /* The one mouse this stand-in reports: product 153, edition 0, layout 0 */
        public List<DeviceInfo> GetConnectedDevices()
        {
            return new List<DeviceInfo>() { new DeviceInfo() { Handle = 1, Product_ID = 153, Edition_ID = 0, Layout = 0 } };
        }
    }

    public class ProfileControllerClient : ServiceClient
    {
        /* A new uniquely named profile, made the active one */
        public Profile Add(Device device)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Device(device.Handle);
                Profile profile = new Profile() { ProfileId = Guid.NewGuid(), Name = DeviceService.UniqueName(state, "Profile") };
                state.Profiles.Add(profile);
                state.ActiveProfileId = profile.ProfileId;
                return profile.Copy();
            }
        }

        /* When the active profile goes, the first one left becomes active; with none left there is no active profile */
        public bool Delete(Profile profile)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Owner(profile.ProfileId);
                if (state == null)
                {
                    return false;
                }
                state.Profiles.RemoveAll(p => p.ProfileId == profile.ProfileId);
                if (state.ActiveProfileId == profile.ProfileId)
                {
                    state.ActiveProfileId = state.Profiles.Select(p => p.ProfileId).FirstOrDefault();
                }
                return true;
            }
        }

        /* Renames the profile, in the profile list and in the slots that store it */
        public bool Rename(Profile profile)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Owner(profile.ProfileId);
                if (state == null)
                {
                    return false;
                }
                state.Profiles.Find(p => p.ProfileId == profile.ProfileId).Name = profile.Name;
                foreach (var slot in state.Slots.Where(s => s.Profile.ProfileId == profile.ProfileId))
                {
                    slot.Profile.Name = profile.Name;
                }
                DeviceService.RefreshMacros(state);
                return true;
            }
        }

        /* A copy with the profile's mappings, a new id and name, made the active one */
        public Profile Duplicate(Profile profile)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Owner(profile.ProfileId);
                Profile copy = new Profile() { ProfileId = Guid.NewGuid(), Name = DeviceService.UniqueName(state, profile.Name + " Copy") };
                state.Profiles.Add(copy);
                state.Mappings[copy.ProfileId] = state.Mappings.ContainsKey(profile.ProfileId) ? state.Mappings[profile.ProfileId].ToList() : new List<Contract.MappingsLib.Mapping>();
                state.ActiveProfileId = copy.ProfileId;
                return copy.Copy();
            }
        }

        /* The active profile, or one with the name "" when the device has none */
        public Profile GetActiveProfileByDeviceHandle(long handle)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Device(handle);
                Profile active = state.Profiles.Find(p => p.ProfileId == state.ActiveProfileId);
                return active != null ? active.Copy() : new Profile() { Name = "" };
            }
        }

        public List<Profile> GetByDeviceHandle(long handle)
        {
            lock (DeviceService.Lock)
            {
                return DeviceService.Device(handle).Profiles.Select(p => p.Copy()).ToList();
            }
        }

        public void SetActiveProfile(Profile profile)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Owner(profile.ProfileId);
                if (state != null)
                {
                    state.ActiveProfileId = profile.ProfileId;
                }
            }
        }
    }

    /* Sign-in stand-in: the signed-in user's login id is the IXTELIN_LOGIN_ID setting, the OS user name by default */
    public class AccountsClient
    {
        static readonly AccountsClient instance = new AccountsClient();

        public static AccountsClient Instance()
        {
            return instance;
        }

        public Task<string> GetIxtelinUserLoginId()
        {
            return Task.FromResult(Environment.GetEnvironmentVariable("IXTELIN_LOGIN_ID") ?? Environment.UserName);
        }
    }
}
