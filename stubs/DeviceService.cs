// Stand-in for the device service itself: the profiles, mappings and on-board memory of each device
// handle, in memory and behind one lock, with the macros the service starts with.
using System;
using System.Collections.Generic;
using System.Linq;
using Contract.MacroLib;
using Contract.MappingsLib;
using Contract.OnBoardMemLib;

namespace Contract.Common
{
    internal class DeviceState
    {
        public List<Profile> Profiles = new List<Profile>();
        public Guid ActiveProfileId;
        public Dictionary<Guid, List<Mapping>> Mappings = new Dictionary<Guid, List<Mapping>>();
        public List<OnBoardMemSlot> Slots = new List<OnBoardMemSlot>();
        public List<OnBoardMacro> Macros = new List<OnBoardMacro>();
    }

    internal static class DeviceService
    {
        internal static readonly object Lock = new object();
        internal const int MaxProfiles = 4;
        /* The memory budget in units; a stored profile takes ProfileSize of it and each stored macro its size */
        internal const double MemoryBudget = 100;
        internal const double ProfileSize = 0.5;

        /* The macros the service starts with; the last is too large to fit on board */
        internal static readonly List<Macro> Macros = new List<Macro>()
        {
            NewMacro("Copy and paste", 8),
            NewMacro("Rapid fire", 40),
            NewMacro("Long recording", 1200),
        };

        static readonly Dictionary<long, DeviceState> devices = new Dictionary<long, DeviceState>();

        static Macro NewMacro(string name, int events)
        {
            return new Macro() { Id = Guid.NewGuid(), Name = name, Events = Enumerable.Range(0, events).Select(i => i % 2 == 0 ? "KeyDown" : "KeyUp").ToList() };
        }

        /* Under Lock: the device's state; a new device starts with one profile that maps the macros as stored macros */
        internal static DeviceState Device(long handle)
        {
            DeviceState state;
            if (!devices.TryGetValue(handle, out state))
            {
                state = new DeviceState();
                Profile profile = new Profile() { ProfileId = Guid.NewGuid(), Name = "Default" };
                state.Profiles.Add(profile);
                state.ActiveProfileId = profile.ProfileId;
                state.Mappings[profile.ProfileId] = Macros.Select(m => new Mapping() { MappingGroup = MappingGroup.StoredMacros, MacroGroup = new MacroGroup() { Id = m.Id } }).ToList();
                devices[handle] = state;
            }
            return state;
        }

        /* Under Lock: the device that holds the profile, or null */
        internal static DeviceState Owner(Guid profileId)
        {
            return devices.Values.FirstOrDefault(d => d.Profiles.Any(p => p.ProfileId == profileId));
        }

        internal static string UniqueName(DeviceState state, string baseName)
        {
            for (int i = 1; ; i++)
            {
                string name = baseName + " " + i;
                if (!state.Profiles.Any(p => p.Name == name))
                {
                    return name;
                }
            }
        }

        internal static int MacroSize(Macro macro)
        {
            return 1 + macro.Events.Count / 10;
        }

        internal static double AvailableMemory(DeviceState state)
        {
            return MemoryBudget - ProfileSize * state.Slots.Count - state.Macros.Sum(m => MacroSize(Macros.First(x => x.Id == m.Guid)));
        }

        internal static IEnumerable<Guid> StoredMacroIds(DeviceState state, Guid profileId)
        {
            List<Mapping> mappings;
            state.Mappings.TryGetValue(profileId, out mappings);
            return (mappings ?? new List<Mapping>()).Where(m => m.MappingGroup == MappingGroup.StoredMacros).Select(m => m.MacroGroup.Id);
        }

        /* Under Lock: each on-board macro lists the stored profiles that map it; a macro none maps is dropped */
        internal static void RefreshMacros(DeviceState state)
        {
            foreach (OnBoardMacro macro in state.Macros)
            {
                macro.OnBoardProfiles = state.Slots.Where(s => StoredMacroIds(state, s.Profile.ProfileId).Contains(macro.Guid)).Select(s => new OnBoardProfile() { Name = s.Profile.Name }).ToList();
            }
            state.Macros.RemoveAll(m => m.OnBoardProfiles.Count == 0);
        }
    }
}
