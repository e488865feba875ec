/*
 * Starts one control in a small Windows Forms host, chosen by the lower-cased first command-line
 * argument, and runs it in a message loop until the form closes. Each case method places its
 * control, fills it with sample data and settings as a form's load code would, then attaches
 * handlers that print the control's events through Print. An unknown name prints usage and ends
 * with exit code 2 before any form is shown. The scheduler case can also write its print pages to
 * a folder named by a second argument.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Stands in for Access, the host: puts the control named on the command line on a form, gives it a
/// little data and a few settings as a VBA form module would, and prints each event it raises.
/// Each control's case is a method of its own, so that only the asked control's types are loaded.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Flushes after every line so that a process reading the piped output sees each event as it
    /// happens.
    /// </summary>
    static void Print(string text) { Console.WriteLine(text); Console.Out.Flush(); }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment for its UI thread, for common dialogs among
    /// other things.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        string name = args.Length > 0 ? args[0].ToLowerInvariant() : "";
        // The scheduler is given a wider window, 1000 pixels against 640, for its time grid. The
        // form is placed at the top-left corner of the screen.
        var form = new Form { Text = "Example host: " + name, ClientSize = new Size(name == "scheduler" ? 1000 : 640, 420), StartPosition = FormStartPosition.Manual, Location = Point.Empty };
        switch (name)
        {
            case "updown": UpDown(form); break;
            case "datepicker": DatePicker(form); break;
            case "kanban": Kanban(form); break;
            case "scheduler": Scheduler(form, args); break;
            case "sidebar": Sidebar(form); break;
            // Returning here skips Application.Run, so no window opens.
            default: Console.Error.WriteLine("usage: Example.exe updown|datepicker|kanban|scheduler [print-folder]|sidebar"); return 2;
        }
        Application.Run(form);
        return 0;
    }

    static void UpDown(Form form)
    {
        var control = new SelteTor.UpDownControl { Location = new Point(20, 20), Size = new Size(120, 32) };
        form.Controls.Add(control);
        // Form_Load
        control.SetRange(0, 20);
        control.Increment = 2;
        control.ShowValue = true;
        control.Horizontal = true;
        control.ThemeName = "Ocean";
        control.Change += () => Print("Change Value=" + control.Value);
        control.UpClick += () => Print("UpClick");
        control.DownClick += () => Print("DownClick");
    }

    static void DatePicker(Form form)
    {
        var date = new EvteVex.DatePickerControl { Location = new Point(20, 20) };
        var range = new EvteVex.DatePickerControl { Location = new Point(20, 80), Mode = EvteVex.PickerMode.DateRange };
        var time = new EvteVex.DatePickerControl { Location = new Point(20, 140), Mode = EvteVex.PickerMode.DateTime, MinuteStep = 15 };
        var settings = new Button { Text = "Settings…", Location = new Point(300, 20), AutoSize = true };
        settings.Click += (s, e) => date.ShowSettings();
        form.Controls.AddRange(new Control[] { date, range, time, settings });
        // Form_Load
        date.Theme = EvteVex.PickerTheme.Ocean;
        date.SetValue(new DateTime(2026, 12, 13));
        // The range runs from Monday 7 to Sunday 13 December 2026, seven days counted inclusively.
        range.SetRange(new DateTime(2026, 12, 7), new DateTime(2026, 12, 13));
        foreach (var picker in new[] { date, range, time })
        {
            var p = picker;
            // The value may be something other than a DateTime, such as an empty value, and is
            // printed as Null then. Dates are printed to the minute.
            p.ValueChanged += value => Print("ValueChanged " + (value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm") : "Null") + " text=" + p.FormattedValue);
            p.RangeChanged += (start, end) => Print("RangeChanged " + start + " - " + end + " days=" + p.RangeDays);
            p.WeekSelected += (start, end, week) => Print("WeekSelected " + start.ToString("yyyy-MM-dd") + " week " + week);
            p.ValidationFailed += text => Print("ValidationFailed '" + text + "'");
        }
    }

    static void Kanban(Form form)
    {
        var board = new TorteVikKanban.KanbanControl { Dock = DockStyle.Fill };
        form.Controls.Add(board);
        // Form_Load
        board.BeginUpdate();
        board.AddColumn("todo", "To do");
        board.AddColumn("doing", "In progress");
        board.AddColumn("done", "Done");
        board.AddCard("c1", "todo", "Invoice run", "Send the December invoices", "High");
        board.AddCard("c2", "todo", "Stock count", "Count the warehouse");
        board.AddCard("c3", "doing", "Price list", "Update the 2027 prices", "", "42");
        board.AddCard("c4", "done", "Backup", "Nightly backup checked");
        // Card c4 is put in Done and then made unmovable, so it can be used to test a drag that
        // must not start.
        board.SetCardMovable("c4", false);
        board.EndUpdate();
        board.Theme = "Cobalt";
        board.CardHeight = 64;
        board.ChangeRequested += change =>
        {
            Print("ChangeRequested " + change.CardKey + " " + change.BeforeColumnKey + " -> " + change.AfterColumnKey + " index " + change.AfterIndex);
            // A move straight from To do to Done is refused with a reason. Moves between any other
            // columns pass unchanged.
            if (change.BeforeColumnKey == "todo" && change.AfterColumnKey == "done") change.Reject("Start the work before finishing it.");
            // Prints the reason for any change that ends up not accepted, not only the one
            // rejected on the line above.
            if (!change.Accepted) Print("  rejected: " + change.Reason);
        };
        // CardIndex reads the card's position back from the board after the move.
        board.CardChanged += change => Print("CardChanged " + change.CardKey + " now in " + change.AfterColumnKey + " at " + board.CardIndex(change.CardKey));
        board.CardDoubleClick += card => Print("CardDoubleClick " + card.Key + " " + card.Title + " selected=" + board.SelectedCardKey);
    }

    /// <summary>A second argument names a folder: the print service then writes the board's pages there as PNG files.</summary>
    static void Scheduler(Form form, string[] args)
    {
        var planner = new ResourceScheduler.PlannerControl { Dock = DockStyle.Fill };
        form.Controls.Add(planner);
        // Form_Load
        DateTime monday = new DateTime(2026, 12, 14);
        planner.BeginUpdate();
        planner.AddResource("rooms", "Meeting rooms");
        // The third argument is the key of a resource added earlier, rooms here and cars below.
        planner.AddResource("r1", "Room Amsterdam", "rooms");
        planner.AddResource("r2", "Room Berlin", "rooms");
        planner.AddResource("cars", "Cars");
        planner.AddResource("c1", "Van 12-AB-34", "cars");
        planner.AddBooking("b1", "r1", monday.AddHours(9), monday.AddHours(12), "Sales meeting", 0xF2C48A);
        // This booking, like the next one, is given an empty key; it is printed through TextKey in
        // the events.
        planner.AddBooking("", "r2", monday.AddHours(10), monday.AddHours(15), "Training", 0x9ADB9A, 1001);
        planner.AddBooking("", "c1", monday.AddDays(1).AddHours(8), monday.AddDays(1).AddHours(17), "Delivery Utrecht", 0xE0B0F0, null, "6f9619ff-8b86-d011-b42d-00cf4fc964ff");
        planner.AddBooking("b4", "r1", monday.AddDays(2).AddHours(13), monday.AddDays(2).AddHours(16), "Board meeting", 0x8AC4F2);
        // Only b4 is kept from moving to another resource row.
        planner.Bookings("b4").AllowMoveToOtherRow = ResourceScheduler.PermissionSetting.PermissionDeny;
        // Hours 0 to 6 and 20 to 23 are hidden, leaving the 13 hours from 07:00 to 19:59 visible.
        for (int h = 0; h < 7; h++) planner.SetHiddenHour(h, true);
        for (int h = 20; h < 24; h++) planner.SetHiddenHour(h, true);
        // The range runs from Monday 14 to Saturday 19 December. The band below covers Thursday 17
        // December.
        planner.ShowRange(monday, monday.AddDays(5));
        planner.AddTimeBand(monday.AddDays(3), monday.AddDays(4), 0xC0C0FF, "Holiday");
        planner.HeaderText = "Planning week 51";
        planner.EndUpdate();
        // Changes are approved as a VBA module would: nothing goes to the cars on a Monday.
        planner.ChangeRequested += change =>
        {
            Print("ChangeRequested " + change.Kind + " " + change.TextKey + " " + change.BeforeResourceId + " -> " + change.AfterResourceId + " " + change.AfterStart.ToString("ddd HH:mm") + "-" + change.AfterEnd.ToString("HH:mm"));
            // Refuses only changes that put a booking on c1 starting on a Monday. Moving b1
            // (Monday 09:00) onto the van is refused; moving the Tuesday delivery within Tuesday
            // is accepted.
            change.Accept = !(change.AfterResourceId == "c1" && change.AfterStart.DayOfWeek == DayOfWeek.Monday);
        };
        planner.BookingChanged += change => Print("BookingChanged " + change.TextKey + " now " + planner.StatusText);
        planner.OnClick += b => Print("OnClick " + b.Text);
        planner.OnDblClick += b => Print("OnDblClick " + b.Text);
        planner.OnContextMenu += c => { Print("OnContextMenu " + c.Booking.Text); c.Handled = true; };
        planner.OnResourceDblClick += id => Print("OnResourceDblClick " + id);
        // The handler changes the hint object's Text, adding a second line to whatever text the
        // control proposed.
        planner.OnHint += h => h.Text = h.Text + Environment.NewLine + "(double-click for details)";
        if (args.Length > 1)
        {
            var print = new ResourceScheduler.PlannerPrintService();
            // CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(args[1]);
            int pages = print.PageCount(planner, 1100, 800);
            // Pages are counted from 0 but the files are numbered from 1. Three pages give
            // page1.png to page3.png, all at the same 1100 by 800 size used for PageCount.
            for (int page = 0; page < pages; page++) print.ExportPage(planner, "Planning", System.IO.Path.Combine(args[1], "page" + (page + 1) + ".png"), page, 1100, 800);
            Print("Printed " + pages + " page(s) to " + args[1]);
        }
    }

    /// <summary>The sidebar's view is WPF: a Windows host runs this case, Mono cannot.</summary>
    static void Sidebar(Form form)
    {
        // Docked left at 260 pixels, the sidebar leaves the rest of the 640-pixel form empty.
        var sidebar = new AccessSidebar.SidebarControl { Dock = DockStyle.Left, Width = 260 };
        form.Controls.Add(sidebar);
        // Form_Load
        sidebar.Theme = "Ocean";
        sidebar.Header1 = "NORTHWIND";
        sidebar.Header2 = "Sales";
        sidebar.BeginPanelUpdate();
        sidebar.AddPanel("main", "Main");
        sidebar.AddPanelItem("main", "orders", "Orders", "document", "Form", "frmOrders");
        sidebar.AddPanelItem("main", "customers", "Customers", "people", "Form", "frmCustomers");
        sidebar.AddPanel("reports", "Reports");
        sidebar.AddPanelItem("reports", "sales", "Sales report", "report", "Report", "rptSales");
        sidebar.EndMenuUpdate();
        // Prints the clicked key together with what GetActionType and GetObjectName report for it.
        sidebar.NavigationClick += key => Print("NavigationClick " + key + " -> " + sidebar.GetActionType(key) + " " + sidebar.GetObjectName(key));
    }
}
