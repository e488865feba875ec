/*
 * Declares a dual COM interface for print preview, printing, page counting and page export. Each
 * member takes the scheduler as an untyped object, so late-bound callers can pass any COM object
 * and the implementing class decides what it accepts.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    [ComVisible(true)]
    [Guid("43233BC0-87F6-427F-8BBA-FD09491CE373")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPlannerPrintService
    {
        [DispId(1)] void ShowPreview(object scheduler, string title);
        [DispId(2)] void PrintDefault(object scheduler, string title);
        [DispId(3)] int PageCount(object scheduler, int width, int height);
        [DispId(4)] void ExportPage(object scheduler, string title, string path, int page, int width, int height);
    }
}
