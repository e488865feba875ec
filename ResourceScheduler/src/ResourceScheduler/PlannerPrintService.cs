/*
 * Previews, prints and exports the scheduler as paged, landscape drawings through a COM-visible
 * service. Each public call takes the scheduler control as a plain object, captures a snapshot of
 * its rows and bars, and draws pages from that snapshot, so changes made to the control later do
 * not reach a document already built. Pages split the rows into blocks that fit the page height
 * and split time into seven-day windows. Page numbers run through every row block of one week
 * before moving to the next week. Bookings that overlap on the same row are stacked in lanes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ResourceScheduler
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IPlannerPrintService))]
    [Guid("124420F1-F2F3-49A7-AE14-88972D959CC4"), ProgId("ResourceScheduler.PrintService")]
    public sealed class PlannerPrintService : IPlannerPrintService
    {
        /// <summary>
        /// Only a PlannerControl is accepted; any other object throws.
        /// </summary>
        static PlannerPrintSnapshot Snapshot(object scheduler)
        {
            var planner = scheduler as PlannerControl;
            if (planner == null) throw new ArgumentException("Pass the existing scheduler control.");
            return planner.CapturePrintSnapshot();
        }
        static PrintDocument Document(PlannerPrintSnapshot snapshot, string title)
        {
            // Margins are in hundredths of an inch, so each side gets 0.35 inch; a blank title
            // falls back to a fixed document name.
            var result = new PrintDocument { DocumentName = string.IsNullOrWhiteSpace(title) ? "Reservista" : title,
                DefaultPageSettings = { Landscape = true, Margins = new Margins(35,35,35,35) } };
            int page = 0;
            // Resetting the counter at BeginPrint lets the same document be printed again from its
            // first page.
            result.BeginPrint += delegate { page = 0; };
            result.PrintPage += delegate(object s, PrintPageEventArgs e)
            { snapshot.Draw(e.Graphics, e.MarginBounds, title, page);
              // The page count is recomputed from the current margin bounds, and printing stops
              // once the counter reaches it.
              e.HasMorePages = ++page < snapshot.PageCount(e.MarginBounds.Width, e.MarginBounds.Height); };
            return result;
        }
        public void ShowPreview(object scheduler, string title)
        { using (var document = Document(Snapshot(scheduler), title)) using (var dialog = new PrintPreviewDialog { Document = document, Icon = DaldaNix.Branding.WindowIcon, Width = 1100, Height = 800, UseAntiAlias = true }) dialog.ShowDialog(); }
        public void PrintDefault(object scheduler, string title)
        { using (var document = Document(Snapshot(scheduler), title)) document.Print(); }
        public int PageCount(object scheduler, int width, int height)
        { return Snapshot(scheduler).PageCount(width, height); }
        /// <summary>
        /// Draws one page into a PNG of exactly width by height pixels on a white background, with
        /// the whole bitmap as the bounds and no margins.
        /// </summary>
        public void ExportPage(object scheduler, string title, string path, int page, int width, int height)
        {
            var snapshot = Snapshot(scheduler);
            // An out-of-range page throws before any bitmap is created.
            if (page < 0 || page >= snapshot.PageCount(width, height)) throw new ArgumentOutOfRangeException("page");
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            { graphics.Clear(Color.White); snapshot.Draw(graphics, new Rectangle(0, 0, width, height), title, page);
              bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png); }
        }
    }

    /// <summary>
    /// A fixed copy of the rows and bars to print; Start and End bound the printed time range.
    /// </summary>
    sealed class PlannerPrintSnapshot
    {
        internal sealed class Row { internal string Id; internal string Text; internal int Depth; }
        internal sealed class Bar { internal string Resource, Text; internal DateTime Start, End; internal Color Fill, Ink; }
        internal Row[] Rows;
        internal Bar[] Bars;
        internal DateTime Start, End;
        /// <summary>
        /// Drawing units: 75 above the grid for the title, date range and day labels, 30 below it
        /// for the page number, and 32 per row.
        /// </summary>
        const int Header = 75, Footer = 30, RowHeight = 32;
        /// <summary>
        /// Example: a height of 500 gives (500 - 75 - 30) / 32 = 12 rows; any height under 137
        /// throws.
        /// </summary>
        int RowsPerPage(int height) { if (height < Header + Footer + RowHeight) throw new ArgumentOutOfRangeException("height"); return (height - Header - Footer) / RowHeight; }
        /// <summary>
        /// The number of seven-day windows, at least one: a 10-day range gives ceil(10 / 7) = 2.
        /// </summary>
        int DayPages { get { return Math.Max(1, (int)Math.Ceiling((End - Start).TotalDays / 7.0)); } }
        /// <summary>
        /// Row pages times week pages. Example: 30 rows at height 500 need 3 row pages, and with 10
        /// days that is 3 * 2 = 6 pages; with no rows there is still one row page, and a width
        /// under 400 throws.
        /// </summary>
        internal int PageCount(int width, int height)
        { if (width < 400) throw new ArgumentOutOfRangeException("width"); return Math.Max(1, (Rows.Length + RowsPerPage(height) - 1) / RowsPerPage(height)) * DayPages; }
        internal void Draw(Graphics g, Rectangle bounds, string title, int page)
        {
            var culture = CultureInfo.GetCultureInfo("nl-NL");
            int rowsPerPage = RowsPerPage(bounds.Height);
            int rowPages = Math.Max(1, (Rows.Length + rowsPerPage - 1) / rowsPerPage);
            if (page < 0 || page >= PageCount(bounds.Width, bounds.Height)) throw new ArgumentOutOfRangeException("page");
            // The row block changes fastest. With 3 row pages of 12 rows, page 4 gives firstRow (4
            // % 3) * 12 = 12 and dayPage 1, so rows 12 to 23 of the second week.
            int firstRow = (page % rowPages) * rowsPerPage;
            int dayPage = page / rowPages;
            var pageStart = Start.AddDays(7 * dayPage); var pageEnd = pageStart.AddDays(7);
            // The last window is cut back to End.
            if (pageEnd > End) pageEnd = End;
            // The label column is at most 185 wide and never more than a quarter of the page.
            int labelWidth = Math.Min(185, bounds.Width / 4); int gridLeft = bounds.Left + labelWidth; int gridWidth = bounds.Width - labelWidth;
            using (var titleFont = new Font("Segoe UI", 13, FontStyle.Bold)) using (var font = new Font("Segoe UI", 8)) using (var dayFont = new Font("Segoe UI", 8, FontStyle.Bold)) using (var line = new Pen(Color.Silver))
            { g.DrawString(title ?? "Reservista", titleFont, Brushes.Black, bounds.Left, bounds.Top);
              // The end is shown one tick earlier, so an end at midnight prints the previous day
              // as the last date.
              g.DrawString(pageStart.ToString("dd-MM-yyyy", culture) + " t/m " + pageEnd.AddTicks(-1).ToString("dd-MM-yyyy", culture), font, Brushes.Black, bounds.Left, bounds.Top + 26);
              int rowsOnPage = Math.Min(rowsPerPage, Rows.Length - firstRow); int gridTop = bounds.Top + Header; double duration = (pageEnd - pageStart).TotalSeconds;
              // Maps time linearly onto the grid: a moment halfway through the window lands at
              // gridLeft plus half of gridWidth.
              Func<DateTime, float> x = d => gridLeft + (float)((d - pageStart).TotalSeconds / duration * gridWidth);
              // Starts at midnight of the window's first date so a partial first day is still
              // drawn, cut to the window.
              for (var d = pageStart.Date; d < pageEnd; d = d.AddDays(1)) { var dayStart = d < pageStart ? pageStart : d; var dayEnd = d.AddDays(1) > pageEnd ? pageEnd : d.AddDays(1); float left = x(dayStart), right = x(dayEnd);
                  if (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday) using (var brush = new SolidBrush(Color.FromArgb(240,240,240))) g.FillRectangle(brush, left, gridTop, right-left, rowsOnPage*RowHeight);
                  g.DrawString(d.ToString("ddd dd-MM", culture), dayFont, Brushes.Black, new RectangleF(left+2, bounds.Top+55, Math.Max(1,right-left-3), 20));
                  g.DrawLine(line, left, gridTop, left, gridTop + rowsOnPage*RowHeight); }
              for (int row = 0; row < rowsOnPage; row++) { var resource = Rows[firstRow+row]; float y = gridTop + row*RowHeight;
                  // Indents two spaces per tree level, at most 8 levels.
                  g.DrawString(new string(' ', Math.Min(8, resource.Depth) * 2) + resource.Text, font, Brushes.Black, new RectangleF(bounds.Left + 2, y + 7, labelWidth - 5, 26));
                  // Takes this row's bars that overlap the window, sorted by start.
                  var hits = Bars.Where(b => b.Resource == resource.Id && b.Start < pageEnd && b.End > pageStart).OrderBy(b => b.Start).ToArray();
                  var lanes = new List<DateTime>(); var laneByBar = new int[hits.Length];
                  // Each bar goes into the first lane whose last bar ends at or before its start,
                  // or else into a new lane. Example: 9–11, 10–12 and 11–13 get lanes 0, 1 and 0.
                  for (int i = 0; i < hits.Length; i++) { int lane = lanes.FindIndex(last => last <= hits[i].Start); if (lane < 0) { lane = lanes.Count; lanes.Add(hits[i].End); } else lanes[lane] = hits[i].End; laneByBar[i] = lane; }
                  // The row's 28 units are shared evenly, so two lanes get 14 each.
                  float laneHeight = 28f / Math.Max(1, lanes.Count);
                  for (int i = 0; i < hits.Length; i++)
                  { var bar = hits[i]; float l = x(bar.Start < pageStart ? pageStart : bar.Start), r = x(bar.End > pageEnd ? pageEnd : bar.End);
                      var rect = new RectangleF(l + 1, y + 2 + laneByBar[i] * laneHeight, Math.Max(1, r-l-2), Math.Max(1,laneHeight-1));
                      // The clip is saved and restored so a bar's text cannot spill outside its
                      // rectangle.
                      using (var fill = new SolidBrush(bar.Fill)) using (var ink = new SolidBrush(bar.Ink)) { g.FillRectangle(fill, rect); g.DrawRectangle(Pens.Gray, rect.X, rect.Y, rect.Width, rect.Height); var clip = g.Save(); g.SetClip(rect); g.DrawString(bar.Text, font, ink, rect); g.Restore(clip); }
                  }
                  g.DrawLine(line, bounds.Left, y + RowHeight, bounds.Right, y + RowHeight);
              } g.DrawRectangle(line, bounds.Left, gridTop, bounds.Width, rowsOnPage*RowHeight); g.DrawLine(line, gridLeft, gridTop, gridLeft, gridTop+rowsOnPage*RowHeight);
              // Pages are numbered from 1, followed by the total.
              g.DrawString("Pagina " + (page + 1) + " / " + PageCount(bounds.Width, bounds.Height), font, Brushes.Black, bounds.Left, bounds.Bottom - 20); }
        }
    }
}
