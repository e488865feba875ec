/*
 * Exposes resource-row and booking-wide display and mouse-permission settings to COM clients. Each
 * setter validates its value, stores it and then calls the owner's changed callback, so the owner
 * is notified only once a valid value is in place. Row height lives on the resource as an override
 * of the owner's default. Each text style falls back to one of the owner's default fonts.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler {
    [Guid("FD0F7E16-F87C-4E54-8EF3-38461C929209"), ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IResourceOptions))]
    public sealed class ResourceAppearance : IResourceAppearance, IResourceOptions {
        readonly PlannerControl owner;
        readonly Resource resource;
        readonly Action changed;
        readonly PlannerTextStyle style;
        internal readonly InteractionPermissions Permissions = new InteractionPermissions();
        internal ResourceAppearance(PlannerControl owner, Resource resource, Action changed) {
            this.owner = owner; this.resource = resource; this.changed = changed;
            style = new PlannerTextStyle(owner, changed, () => owner.DefaultResourceFont);
        }
        /// <summary>
        /// Reading gives the resource's own height, or the owner's default when none is set.
        /// Writing 0 skips validation and clears the override, so after setting 0 a read returns
        /// DefaultRowHeight.
        /// </summary>
        public int RowHeight { get { return resource.HeightOverride ?? owner.DefaultRowHeight; } set { if (value == 0) resource.HeightOverride = null; else { PlannerControl.ValidateRowHeight(value); resource.HeightOverride = value; } changed(); } }
        /// <summary>
        /// Assigning never swaps the style object: it links the existing one to the given preset,
        /// or resets it when the value is null.
        /// </summary>
        public PlannerTextStyle TextStyle { get { return style; } set { style.Link(value); } }
        public PermissionSetting AllowMoveInTime { get { return Permissions.MoveInTime; } set { InteractionPermissions.Validate(value); Permissions.MoveInTime = value; changed(); } }
        public PermissionSetting AllowMoveToOtherRow { get { return Permissions.MoveToOtherRow; } set { InteractionPermissions.Validate(value); Permissions.MoveToOtherRow = value; changed(); } }
        public PermissionSetting AllowResize { get { return Permissions.Resize; } set { InteractionPermissions.Validate(value); Permissions.Resize = value; changed(); } }
        /// <summary>
        /// The style reset, which calls changed, runs last, so the notification sees the
        /// permissions and height override already cleared.
        /// </summary>
        public void Reset() { Permissions.Reset(); resource.HeightOverride = null; style.Reset(); }
    }
    [Guid("74F1A987-D247-4F73-A399-581D3ED5049B"), ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IBookingOverlapOptions))]
    public sealed class BookingAppearance : IBookingAppearance, IBookingOptions, IBookingOverlapOptions {
        internal readonly InteractionPermissions Permissions = new InteractionPermissions();
        PermissionSetting allowOverlap; readonly PlannerTextStyle style; readonly Action changed;
        internal BookingAppearance(PlannerControl owner, Action changed) { this.changed = changed; style = new PlannerTextStyle(owner, changed, () => owner.DefaultBookingFont); }
        public PlannerTextStyle TextStyle { get { return style; } set { style.Link(value); } }
        /// <summary>
        /// Overlap sits in its own field, not in Permissions, so Permissions.Reset leaves it alone
        /// and Reset sets it back to PermissionInherit separately.
        /// </summary>
        public PermissionSetting AllowOverlap { get { return allowOverlap; } set { InteractionPermissions.Validate(value); allowOverlap = value; changed(); } }
        public PermissionSetting AllowMoveInTime { get { return Permissions.MoveInTime; } set { InteractionPermissions.Validate(value); Permissions.MoveInTime = value; changed(); } }
        public PermissionSetting AllowMoveToOtherRow { get { return Permissions.MoveToOtherRow; } set { InteractionPermissions.Validate(value); Permissions.MoveToOtherRow = value; changed(); } }
        public PermissionSetting AllowResize { get { return Permissions.Resize; } set { InteractionPermissions.Validate(value); Permissions.Resize = value; changed(); } }
        public void Reset() { allowOverlap = PermissionSetting.PermissionInherit; Permissions.Reset(); style.Reset(); }
    }
}
