// Stand-in for the device service's mapping contract: each profile's button mappings, kept in DeviceService.
using System;
using System.Collections.Generic;
using System.Linq;
using Contract.Common;

namespace Contract.MappingsLib
{
    public enum MappingGroup
    {
        StoredMacros
    }

    public class MacroGroup
    {
        public Guid Id { get; set; }
    }

    public class Mapping
    {
        public MappingGroup MappingGroup { get; set; }
        public MacroGroup MacroGroup { get; set; }
    }

    public class Mappings
    {
        public List<Mapping> MappingList { get; set; }
    }

    public class MappingClient : ServiceClient
    {
        /* The mappings of the device's active profile */
        public Mappings GetByDeviceHandle(long handle)
        {
            lock (DeviceService.Lock)
            {
                DeviceState state = DeviceService.Device(handle);
                List<Mapping> mappings;
                state.Mappings.TryGetValue(state.ActiveProfileId, out mappings);
                return new Mappings() { MappingList = mappings == null ? new List<Mapping>() : mappings.ToList() };
            }
        }
    }
}
