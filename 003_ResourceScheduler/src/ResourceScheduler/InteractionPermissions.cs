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
    }
}
