// Stand-in for the device service's macro contract: the macros it holds are the seeded ones in DeviceService.
using System;
using System.Collections.Generic;
using System.Linq;
using Contract.Common;

namespace Contract.MacroLib
{
    public class Macro
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<string> Events { get; set; }
    }

    public class MacroClient : ServiceClient
    {
        /* null when the service holds no macro with that id */
        public Macro Get(Guid id)
        {
            Macro macro = DeviceService.Macros.FirstOrDefault(m => m.Id == id);
            return macro == null ? null : new Macro() { Id = macro.Id, Name = macro.Name, Events = macro.Events.ToList() };
        }
    }
}
