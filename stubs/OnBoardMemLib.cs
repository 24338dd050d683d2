// Stand-in for the device service's on-board memory contract: the mouse's four memory slots and the
// macros stored with them, kept in DeviceService. Every write is finished before the call returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.OnBoardMemLib;
using Contract.Common;
using Contract.MacroLib;

namespace Contract.OnBoardMemLib
{
    public class OnBoardMemSlot
    {
        public int Index { get; set; }
        public Profile Profile { get; set; }
        /* MD5 of the login id of the user who wrote the slot */
        public string IxtelinID { get; set; }

        internal OnBoardMemSlot Copy()
        {
            return new OnBoardMemSlot() { Index = Index, Profile = Profile.Copy(), IxtelinID = IxtelinID };
        }
    }

    public class OnBoardMem
    {
        public int MaxProfiles { get; set; }
        public double AvailableMemory { get; set; }
        public List<OnBoardMemSlot> OnBoardMemSlots { get; set; }
    }

    public class OnBoardProfile
    {
        public string Name { get; set; }
    }

    public class OnBoardMacro
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        /* The stored profiles that use the macro */
        public List<OnBoardProfile> OnBoardProfiles { get; set; } = new List<OnBoardProfile>();
    }

    public class OnBoardMemClient : ServiceClient
    {
        public OnBoardMem GetByDeviceHandle(long handle)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Device(handle);
                return new OnBoardMem() { MaxProfiles = DeviceService.MaxProfiles, AvailableMemory = DeviceService.AvailableMemory(state), OnBoardMemSlots = state.Slots.Select(s => s.Copy()).ToList() };
            }
        }

        public Task<OnBoardMem> GetByDeviceHandleAsync(long handle)
        {
            return Task.FromResult(GetByDeviceHandle(handle));
        }

        /* Fills slot with the stored slot of its index; false for an empty slot */
        public bool GetProfile(long handle, ref OnBoardMemSlot slot)
        {
            lock (DeviceService.Lock)
            {
                int index = slot.Index;
                OnBoardMemSlot stored = DeviceService.Device(handle).Slots.Find(s => s.Index == index);
                if (stored == null)
                {
                    return false;
                }
                slot = stored.Copy();
                return true;
            }
        }

        /// <summary>
        /// Stores the slot's profile with its stored macros, stamped with the signed-in user's hash.
        /// Result bits: 1 no room for the profile, 2 slot index not 1..MaxProfiles, 8 some of its
        /// stored macros did not fit.
        /// </summary>
        public int AddProfile(long handle, OnBoardMemSlot slot)
        {
            if (slot.Index < 1 || slot.Index > DeviceService.MaxProfiles)
            {
                return 2;
            }
            string userHash = OnboardMemMD5.GetHash(AccountsClient.Instance().GetIxtelinUserLoginId().Result);
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Device(handle);
                state.Slots.RemoveAll(s => s.Index == slot.Index);
                DeviceService.RefreshMacros(state);
                if (DeviceService.AvailableMemory(state) < DeviceService.ProfileSize)
                {
                    return 1;
                }
                int result = 0;
                state.Slots.Add(new OnBoardMemSlot() { Index = slot.Index, Profile = slot.Profile.Copy(), IxtelinID = userHash });
                foreach (Guid id in DeviceService.StoredMacroIds(state, slot.Profile.ProfileId))
                {
                    Macro macro = DeviceService.Macros.FirstOrDefault(m => m.Id == id);
                    if (macro == null || state.Macros.Any(m => m.Guid == id))
                    {
                        continue;
                    }
                    if (DeviceService.MacroSize(macro) <= DeviceService.AvailableMemory(state))
                    {
                        state.Macros.Add(new OnBoardMacro() { Guid = id, Name = macro.Name });
                    }
                    else
                    {
                        result |= 8;
                    }
                }
                DeviceService.RefreshMacros(state);
                return result;
            }
        }

        /* Empties the slot and drops the macros no stored profile uses; false for an empty slot */
        public bool DeleteProfile(long handle, int index)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Device(handle);
                if (state.Slots.RemoveAll(s => s.Index == index) == 0)
                {
                    return false;
                }
                DeviceService.RefreshMacros(state);
                return true;
            }
        }

        public Task<List<OnBoardMacro>> GetOnBoardMacroProfileListAsync(Device device)
        {
            lock (DeviceService.Lock)
            {
                return Task.FromResult(DeviceService.Device(device.Handle).Macros.Select(m => new OnBoardMacro() { Guid = m.Guid, Name = m.Name, OnBoardProfiles = m.OnBoardProfiles.ToList() }).ToList());
            }
        }

        public int GetMacroSize(long handle, Macro macro)
        {
            return DeviceService.MacroSize(macro);
        }

        public bool HasMacro(long handle, Guid macroId)
        {
            lock (DeviceService.Lock)
            {
                return DeviceService.Device(handle).Macros.Any(m => m.Guid == macroId);
            }
        }
    }
}
