using System;
using System.Collections.Generic;
using System.Linq;
using Contract.MacroLib;

namespace Ixtelin.Synapse3.Common
{
    public static class UtilityFunctions
    {
        /* Raised for the view to open the reset window */
        public static event EventHandler OpenResetWindow;

        /* Ids of the profiles whose on-board memory change is being processed */
        public static List<Guid> OBMProcessingProfilesIds = new List<Guid>();

        /* The circle colours of slots 0 to 4 */
        public static string[] onBoardMemSlotColorsForFiveSlot = { "#FF44D62C", "#FFE53935", "#FF1E88E5", "#FFFDD835", "#FF8E24AA" };

        /* The colours of slots 1 to 4 */
        public static string[] onBoardMemSlotColors = onBoardMemSlotColorsForFiveSlot.Skip(1).ToArray();

        public static void RaiseOpenResetWindowEvent()
        {
            OpenResetWindow?.Invoke(null, EventArgs.Empty);
        }

        /* A macro with a name and at least one event */
        public static bool IsValid(Macro macro)
        {
            return !string.IsNullOrEmpty(macro.Name) && macro.Events != null && macro.Events.Count > 0;
        }
    }
}
