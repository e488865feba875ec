/*
 * Declares a dual COM interface that exposes theme, style and weekday colours through dedicated
 * choice and weekday types instead of the strings and ints used on the planner interfaces.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    [ComVisible(true)]
    [Guid("249c43ba-ac96-4132-bb99-407e11b9fccc")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISchedulerChoices
    {
        [DispId(1)]
        SchedulerThemeChoice Theme { get; set; }

        [DispId(2)]
        SchedulerStyleChoice Style { get; set; }

        [DispId(3)]
        void SetWeekdayColor(SchedulerWeekday day, int color);

        /// <summary>
        /// The colour is returned as object rather than int, so late-bound callers receive a
        /// VARIANT whose type is set by the implementing class.
        /// </summary>
        [DispId(4)]
        object GetWeekdayColor(SchedulerWeekday day);

        [DispId(5)]
        void ClearWeekdayColor(SchedulerWeekday day);
    }
}
