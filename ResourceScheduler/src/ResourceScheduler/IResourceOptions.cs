/*
 * Declares two dual COM interfaces for per-resource settings. IResourceOptions repeats
 * IResourceAppearance's row height, text style and Reset under the same DispIds 1 to 3. It then
 * adds three PermissionSetting values, whereas the planner-level Allow flags are plain bools.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    [ComVisible(true)]
    [Guid("68745E56-11CB-4018-A19A-E6B9483086E0")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IResourceAppearance
    {
        [DispId(1)] int RowHeight { get; set; }
        [DispId(2)] PlannerTextStyle TextStyle { get; set; }
        [DispId(3)] void Reset();
    }

    [ComVisible(true)]
    [Guid("E686AD49-F257-4E31-8931-EE3E4C9CAC87")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IResourceOptions
    {
        [DispId(1)] int RowHeight { get; set; }
        [DispId(2)] PlannerTextStyle TextStyle { get; set; }
        [DispId(3)] void Reset();
        [DispId(4)] PermissionSetting AllowMoveInTime { get; set; }
        [DispId(5)] PermissionSetting AllowMoveToOtherRow { get; set; }
        [DispId(6)] PermissionSetting AllowResize { get; set; }
    }
}
