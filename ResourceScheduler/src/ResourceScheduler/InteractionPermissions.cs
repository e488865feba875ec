using System.Collections.Generic;
using System;

namespace ResourceScheduler
{
    sealed class InteractionPermissions
    {
        internal PermissionSetting MoveInTime, MoveToOtherRow, Resize;
        /// <summary>
        /// Relies on the enum order running from PermissionInherit to PermissionDeny with nothing
        /// outside that range allowed.
        /// </summary>
        internal static void Validate(PermissionSetting value)
        { if (value < PermissionSetting.PermissionInherit || value > PermissionSetting.PermissionDeny) throw new ArgumentException("Choose PermissionInherit, PermissionAllow or PermissionDeny."); }
        internal void Reset() { MoveInTime = MoveToOtherRow = Resize = PermissionSetting.PermissionInherit; }
        /// <summary>
        /// The first setting that is not PermissionInherit decides, in the order given: the
        /// booking's, its row's, then its parent rows'; when all inherit, the scheduler's switch.
        /// </summary>
        internal static bool Resolve(IEnumerable<PermissionSetting> settings, bool scheduler)
        {
            foreach (PermissionSetting setting in settings) if (setting != PermissionSetting.PermissionInherit) return setting == PermissionSetting.PermissionAllow;
            return scheduler;
        }
    }
}
