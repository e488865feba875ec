/*
 * Builds a popup control for picking a date, a time, a date and time, or a date range, laid out
 * from a validated copy of the settings. The header holds a text box and a summary line, the
 * centre holds an optional shortcut rail, a month grid and hour/minute lists, and the bottom bar
 * holds Apply, Cancel, an optional Clear and the range-shift buttons. Clicks, shortcuts, list
 * picks and typing all change shared state (draft, rangeEnd, week, month, hours, minutes), and
 * Render then redraws every widget from that state. Applied carries the parsed value and the
 * selected week, and Cancelled is raised on Cancel or Escape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace EvteVex {
    internal sealed class PickerPanel : UserControl {
        private readonly PickerSettings settings;
        private readonly Palette palette;
        private readonly CultureInfo culture;
        /// <summary>
        /// Set once from the culture's two-letter language code. L returns the Dutch text when this
        /// is true and English for every other culture, while month and day names still come from
        /// the culture itself.
        /// </summary>
        private readonly bool dutch;
        private readonly TextBox dateInput = new TextBox();
        private readonly Label heading = new Label { UseMnemonic = false };
        private readonly Label detail = new Label();
        private readonly Label status = new Label();
        private readonly Label error = new Label();
        private readonly Label clock = new Label();
        private readonly TableLayoutPanel days = new TableLayoutPanel();
        private readonly ComboBox monthBox = new ComboBox();
        private readonly ComboBox yearBox = new ComboBox();
        private readonly ListBox hourList = new ListBox();
        private readonly ListBox minuteList = new ListBox();
        private readonly ErrorProvider errors;
        private readonly List<Font> scaledFonts = new List<Font>();
        /// <summary>
        /// draft is the chosen value, and in range mode the range start. rangeEnd is the inclusive
        /// range end. week is the first day of a whole-week pick and is null whenever the selection
        /// is not a whole week.
        /// </summary>
        private DateTime? draft, week, rangeEnd;
        /// <summary>
        /// True after the first grid click in range mode, so that the next click completes the
        /// range instead of starting a new one.
        /// </summary>
        private bool choosingEnd;
        private ToneButton previousRange, nextRange;
        /// <summary>
        /// Always the first day of the month the grid shows. MoveMonth compares it against
        /// 100-01-01 and 9998-12-01.
        /// </summary>
        private DateTime month;
        private int hours, minutes;
        /// <summary>
        /// While this is true, the selection-changed handlers ignore events, because Render sets
        /// those selections itself and would otherwise feed them back into state.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Combines screen DPI with the configured font size relative to 10 pt. For example, 144
        /// DPI with a 10 pt font gives 1.5, and 96 DPI with 12 pt gives 1.2.
        /// </summary>
        private float dpiScale = 1;
        /// <summary>
        /// Taken from settings.ReadFont in the constructor. ScaleFonts and the grid header labels,
        /// which are rebuilt on every render, use this family and style.
        /// </summary>
        private string popupFontFamily;
        private FontStyle popupFontStyle;

        private bool IsClassic => settings.PickerStyle == "Classic";
        private bool IsRange => settings.Mode == PickerMode.DateRange;
        internal DateTime? Draft => draft;
        internal DateTime? RangeEnd => rangeEnd;
        internal event Action<DateTime?, DateTime?> Applied;
        internal event Action Cancelled;

        internal PickerPanel(PickerSettings source, DateTime? initial, DateTime? initialEnd = null) {
            settings = source.Copy();
            settings.Validate();
            palette = Palette.Get(settings);
            culture = CultureInfo.GetCultureInfo(settings.CultureName);
            dutch = culture.TwoLetterISOLanguageName == "nl";
            draft = initial.HasValue ? Dates.Normalize(initial.Value, settings.Mode) : null;
            // Without an explicit end, the range end falls back to initial, so a single initial
            // date opens as a one-day range. Outside range mode rangeEnd stays null.
            rangeEnd = IsRange ? (initialEnd ?? initial)?.Date : null;
            // Only the displayed month is clamped to MinDate..MaxDate, not draft. For example, an
            // initial date in 1990 with MinDate in 2000 opens the grid on the MinDate month.
            DateTime current = initial ?? DateTime.Today;
            if (current < settings.MinDate) current = settings.MinDate;
            if (current > settings.MaxDate) current = settings.MaxDate;
            month = new DateTime(current.Year, current.Month, 1);
            // With no initial value the lists start at the current hour and minute 00.
            hours = initial?.Hour ?? DateTime.Now.Hour;
            minutes = initial?.Minute ?? 0;
            // Automatic scaling is off because the constructor scales the layout and fonts itself,
            // using dpiScale, after the first Render.
            AutoScaleMode = AutoScaleMode.None;
            Font = new Font("Segoe UI", 13.33f, FontStyle.Regular, GraphicsUnit.Pixel);
            BackColor = palette.Background;
            ForeColor = palette.Ink;
            bool datePart = settings.Mode != PickerMode.Time;
            bool timePart = settings.Mode == PickerMode.Time || settings.Mode == PickerMode.DateTime;
            // Widths add up by part. Modern DateTime with shortcuts is 142+344+146 = 632, and Time
            // alone is 236, raised to the 350 minimum.
            int rail = datePart && settings.ShowShortcuts
             ? (IsClassic ? 132 : 142) : 0;
            int dateWidth = datePart ? (IsClassic ? 322 : 344) : 0;
            int timeWidth = timePart ? (datePart ? 146 : 236) : 0;
            Size = new Size(Math.Max(350, rail + dateWidth + timeWidth),
             IsClassic ? (IsRange ? 430 : 392) : (IsRange ? 504 : 468));
            errors = new ErrorProvider{ContainerControl=this, BlinkStyle=ErrorBlinkStyle.NeverBlink};
            var top = new Panel {
                Width=Width, Dock=DockStyle.Top, Height=IsClassic ? 76 : 100, BackColor=palette.Header,
                Padding=new Padding(20,12,20,10)
            };
            heading.SetBounds(20,10,Width-40,20);
            // DateTime and DateRange both reach the "DATE & TIME" branch here, and the next line
            // replaces the text for ranges.
            heading.Text=L(settings.Mode==PickerMode.Date ? "SELECT DATE" : settings.Mode==PickerMode.Time
                ? "SELECT TIME" : "DATE & TIME", settings.Mode==PickerMode.Date ? "KIES DATUM" :
                settings.Mode==PickerMode.Time ? "KIES TIJD" : "DATUM & TIJD");
            if (IsRange) heading.Text=L("SELECT DATE RANGE","KIES DATUMBEREIK");
            heading.ForeColor=palette.Muted;
            heading.Font=new Font("Segoe UI",12,FontStyle.Bold,GraphicsUnit.Pixel);
            dateInput.SetBounds(20,IsClassic ? 27 : 33,Width-40,IsClassic ? 24 : 28);
            dateInput.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            dateInput.Font=new Font("Segoe UI",IsClassic ? 14 : 18,FontStyle.Regular,GraphicsUnit.Pixel);
            dateInput.ForeColor=palette.Ink; dateInput.BackColor=palette.Background;
            dateInput.BorderStyle=BorderStyle.FixedSingle;
            dateInput.AccessibleName=L("Type date or time","Typ datum of tijd"); dateInput.Text=DraftText;
            detail.SetBounds(20,IsClassic ? 52 : 65,Width-40,IsClassic ? 18 : 22);
            detail.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            detail.ForeColor=palette.Muted;
            top.Controls.AddRange(new Control[]{heading,dateInput,detail}); Controls.Add(top);
            var bottom = new Panel {
                Width=Width, Dock=DockStyle.Bottom, Height=IsRange ? 104 : 68,
                Padding=new Padding(12), BackColor=palette.Background
            };
            status.SetBounds(14,8,Width-26,18);
            status.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            status.Font=new Font("Segoe UI",11.33f,FontStyle.Regular,GraphicsUnit.Pixel);
            status.ForeColor=palette.Muted; bottom.Controls.Add(status);
            var apply = Button(L("Apply","Toepassen"), () => ApplyDraft(), true);
            apply.SetBounds(Width-114,IsRange ? 65 : 29,100,32);
            apply.Anchor=AnchorStyles.Bottom|AnchorStyles.Right; bottom.Controls.Add(apply);
            var cancel = Button(L("Cancel","Annuleren"), () => {
                Cancelled?.Invoke();
            });
            cancel.SetBounds(Width-218,IsRange ? 65 : 29,100,32);
            cancel.Anchor=AnchorStyles.Bottom|AnchorStyles.Right; bottom.Controls.Add(cancel);
            if (settings.AllowNull) {
                var clear = Button(L("Clear","Wissen"), () => {
                    // Clear resets every piece of selection state, including a half-finished
                    // range, before redrawing.
                    draft=null; week=null; rangeEnd=null; choosingEnd=false; dateInput.Text=""; Render();
                });
                clear.SetBounds(14,IsRange ? 65 : 29,80,32); bottom.Controls.Add(clear);
            }
            if (IsRange) {
                // These two buttons exist only in range mode, and Render touches them only then.
                // Render sets their Enabled state from CanShift on every redraw.
                previousRange=Button(L("‹ Previous period","‹ Vorige periode"), () => ShiftDraft(-1));
                nextRange=Button(L("Next period ›","Volgende periode ›"), () => ShiftDraft(1));
                previousRange.SetBounds(14,29,180,30); nextRange.SetBounds(Width-194,29,180,30);
                nextRange.Anchor=AnchorStyles.Top|AnchorStyles.Right;
                bottom.Controls.AddRange(new Control[]{previousRange,nextRange});
            }
            Controls.Add(bottom);
            var center = new Panel { Dock=DockStyle.Fill };
            // WinForms docks controls in reverse z-order, so bringing the Fill panel to the front
            // makes it take only the space left by the top and bottom panels. The calendar panel
            // below does the same inside the centre panel.
            Controls.Add(center); center.BringToFront();
            if (rail > 0) {
                var left = new FlowLayoutPanel {
                    Dock=DockStyle.Left, Width=rail, BackColor=palette.Rail,
                    FlowDirection=FlowDirection.TopDown, WrapContents=false,
                    Padding=IsClassic ? new Padding(10,8,8,4) : new Padding(10,18,8,8)
                };
                left.Controls.Add(new Label{Text=L("QUICK SELECT","SNEL KIEZEN"),ForeColor=palette.Muted,
                    Height=IsClassic ? 20 : 26,Width=IsClassic ? 112 : 120,
                    Margin=IsClassic ? Padding.Empty : new Padding(3),
                    Font=new Font("Segoe UI",11.33f,FontStyle.Bold,GraphicsUnit.Pixel)});
                AddShortcut(left,L("Today","Vandaag"),()=>DateTime.Today);
                AddShortcut(left,L("Tomorrow","Morgen"),()=>DateTime.Today.AddDays(1));
                AddShortcut(left,L("Yesterday","Gisteren"),()=>DateTime.Today.AddDays(-1));
                // The last argument marks a whole-week pick, so the button is usable only if both
                // Monday and Monday+6 are allowed.
                AddShortcut(left,L("This week","Deze week"),()=>Dates.Monday(DateTime.Today),true);
                AddShortcut(left,L("Next week","Volgende week"),()=>Dates.Monday(DateTime.Today).AddDays(7),true);
                AddShortcut(left,L("Next month","Over een maand"),()=>DateTime.Today.AddMonths(1));
                center.Controls.Add(left);
            }
            if (timePart) {
            // Docks to the right of the calendar when a date part exists, and fills the centre
            // when time is picked alone.
            var time = new Panel { Dock=datePart ? DockStyle.Right : DockStyle.Fill, Width=timeWidth,
                Padding=new Padding(10), BackColor=palette.Background };
            time.Controls.Add(new Label{Text=L("TIME","TIJD"),Location=new Point(12,18),Width=120,ForeColor=palette.Muted,
                Font=new Font("Segoe UI",11.33f,FontStyle.Bold,GraphicsUnit.Pixel)});
            clock.SetBounds(12,42,timeWidth-24,34);
            clock.Font=new Font("Segoe UI",26.67f,FontStyle.Regular,GraphicsUnit.Pixel);
            clock.ForeColor=palette.Accent; time.Controls.Add(clock);
            time.Controls.Add(new Label{Text=L("Hour","Uur"),Location=new Point(14,90),Width=52,ForeColor=palette.Muted});
            time.Controls.Add(new Label{Text=L("Min","Min"),Location=new Point(timeWidth/2+8,90),Width=52,ForeColor=palette.Muted});
            SetupList(hourList,new Rectangle(12,114,(timeWidth-30)/2,162));
            SetupList(minuteList,new Rectangle(timeWidth/2+4,114,(timeWidth-30)/2,162));
            time.Controls.AddRange(new Control[]{hourList,minuteList});
            // Item i is hour i, so SelectedIndex can be used directly as the hour.
            for(int i=0;i<24;i++)hourList.Items.Add(i.ToString("00"));
            hourList.SelectedIndexChanged += (s,e) => {
                if(!updating && hourList.SelectedIndex>=0){hours=hourList.SelectedIndex;SetTime();}
            };
            minuteList.SelectedIndexChanged += (s,e) => {
                // The minute list can skip values when a step is set, so the minute is parsed from
                // the item text, not taken from its index.
                if(!updating && minuteList.SelectedItem!=null){minutes=int.Parse((string)minuteList.SelectedItem);SetTime();}
            };
            center.Controls.Add(time);
            }
            if (datePart) {
            var calendarPanel = new Panel { Dock=DockStyle.Fill, Padding=new Padding(12,12,12,8) };
            center.Controls.Add(calendarPanel);
            calendarPanel.BringToFront();
            var nav = new Panel { Dock=DockStyle.Top, Height=48 };
            monthBox.BackColor=palette.Background; monthBox.ForeColor=palette.Ink;
            yearBox.BackColor=palette.Background; yearBox.ForeColor=palette.Ink;
            monthBox.DropDownStyle=ComboBoxStyle.DropDownList;
            monthBox.FlatStyle=IsClassic ? FlatStyle.Standard : FlatStyle.Flat;
            monthBox.SetBounds(2,6,119,28); monthBox.AccessibleName=L("Month","Maand");
            // Month names come from the culture, so index + 1 is the month number used by the
            // handlers below.
            for(int i=1;i<=12;i++)monthBox.Items.Add(culture.DateTimeFormat.GetMonthName(i));
            yearBox.SetBounds(124,6,76,28);
            yearBox.DropDownStyle=ComboBoxStyle.DropDownList;
            yearBox.FlatStyle=IsClassic ? FlatStyle.Standard : FlatStyle.Flat;
            yearBox.MaxDropDownItems=12;
            PopulateYears();
            yearBox.AccessibleName=L("Year","Jaar");
            var previous=Button("‹",()=>MoveMonth(-1)); previous.SetBounds(214,3,36,32);
            previous.AccessibleName=L("Previous month","Vorige maand");
            var next=Button("›",()=>MoveMonth(1)); next.SetBounds(253,3,36,32);
            next.AccessibleName=L("Next month","Volgende maand");
            nav.Controls.AddRange(new Control[]{monthBox,yearBox,previous,next});
            calendarPanel.Controls.Add(nav);
            monthBox.SelectedIndexChanged += (s,e)=>{
                // Rebuilds month from both boxes and redraws only the grid, not the whole panel.
                if(!updating){month=new DateTime((int)yearBox.SelectedItem,monthBox.SelectedIndex+1,1);RenderCalendar();}
            };
            yearBox.SelectedIndexChanged += (s,e)=>{
                if(!updating && yearBox.SelectedItem!=null && monthBox.SelectedIndex>=0){month=new DateTime((int)yearBox.SelectedItem,monthBox.SelectedIndex+1,1);RenderCalendar();}
            };
            days.Dock=DockStyle.Fill; days.Margin=Padding.Empty; days.Padding=Padding.Empty;
            // One header row and six week rows give 42 days, enough for any month starting on any
            // weekday. An extra first column holds week numbers when they are shown.
            days.ColumnCount=settings.ShowWeekNumbers ? 8 : 7;
            days.RowCount=7;
            for(int i=0;i<days.ColumnCount;i++)days.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f/days.ColumnCount));
            days.RowStyles.Add(new RowStyle(SizeType.Absolute,25));
            for(int i=0;i<6;i++)days.RowStyles.Add(new RowStyle(SizeType.Percent, 16.666666f));
            calendarPanel.Controls.Add(days);
            days.BringToFront();
            }
            // SuppressKeyPress keeps Enter and Escape from reaching the text box after they apply
            // or cancel.
            dateInput.KeyDown += (s,e)=>{
                if(e.KeyCode==Keys.Enter){e.SuppressKeyPress=true;ApplyDraft();}
                else if(e.KeyCode==Keys.Escape){e.SuppressKeyPress=true;Cancelled?.Invoke();}
            };
            // The first Render fills every control before scaling, so the scaled fonts and bounds
            // apply to populated controls.
            Render();
            using(Graphics g=CreateGraphics()){
                using(var actual=settings.ReadFont(true)){
                    popupFontFamily=actual.FontFamily.Name;popupFontStyle=actual.Style;
                    dpiScale=(g.DpiX/96f)*actual.SizeInPoints/10f;
                }
                // Layout is scaled only when the factor differs from 1 by more than 1%. The
                // owner-drawn list rows get their height set separately from the 32 px base, so
                // 1.5 gives 48.
                if(Math.Abs(dpiScale-1)>.01f){
                    Scale(new SizeF(dpiScale,dpiScale));
                    hourList.ItemHeight=(int)Math.Round(32f*dpiScale);
                    minuteList.ItemHeight=(int)Math.Round(32f*dpiScale);
                }
                // Runs even when the scale is about 1, so the configured font family and style are
                // still applied to every control.
                ScaleFonts(this,dpiScale);
            }
        }
        private void PopulateYears() {
            _=yearBox.Handle; yearBox.BeginUpdate();
            try {
                // Range(100, 9899) gives the years 100..9998. Descending order maps y to 10098 −
                // y, so 100 becomes 9998 and 9998 becomes 100. Items are boxed ints, which the
                // handlers cast back and Render matches with SelectedItem = month.Year.
                yearBox.Items.AddRange(Enumerable.Range(100,9899)
                 .Select(y=>settings.YearsDescending ? (object)(10098-y) : y).ToArray());
            } finally {
                yearBox.EndUpdate();
            }
        }
        private string L(string en,string nl){return dutch ? nl : en;}
        /// <summary>
        /// Children are handled before the parent. That way a child that inherits its font reads
        /// the parent's unscaled size, and nothing is scaled twice. Each new font is kept in
        /// scaledFonts so that Dispose can release it.
        /// </summary>
        private void ScaleFonts(Control parent, float scale) {
            foreach (Control child in parent.Controls) ScaleFonts(child, scale);
            var scaled = new Font(popupFontFamily, parent.Font.Size*scale,
             parent.Font.Style | popupFontStyle, parent.Font.Unit);
            scaledFonts.Add(scaled); parent.Font=scaled;
        }
        /// <summary>
        /// In the modern style a primary button is filled with the accent colour. In the classic
        /// style every button uses the normal background and ink.
        /// </summary>
        private ToneButton Button(string text, Action action, bool primary=false) {
            var button=new ToneButton{Classic=IsClassic,Text=text};
            button.Fill=primary && !IsClassic ? palette.Accent : palette.Background;
            button.Ink=IsClassic ? palette.Ink : (primary ? palette.SelectedText : palette.Accent);
            button.Click += (s,e)=>action(); return button;
        }
        /// <summary>
        /// Enabled is decided once, here. The click runs date() again and re-checks Allowed,
        /// because Today may have changed since the popup opened.
        /// </summary>
        private void AddShortcut(FlowLayoutPanel panel,string text,Func<DateTime> date,bool wholeWeek=false){
            var button=Button(text,()=>{
                var target=date();
                if(!Dates.Allowed(target,settings)||(wholeWeek&&!Dates.Allowed(target.AddDays(6),settings)))return;
                Pick(target,wholeWeek,true);
            });
            button.Width=IsClassic ? 112 : 122;
            button.Height=IsClassic ? 29 : 35;
            if(IsClassic)button.Margin=new Padding(0,2,0,2);
            button.Fill=palette.Rail;
            button.Enabled=Dates.Allowed(date(),settings)&&(!wholeWeek||Dates.Allowed(date().AddDays(6),settings));
            panel.Controls.Add(button);
        }
        /// <summary>
        /// Owner-drawn rows paint the selected item in the accent colour, with centred text in the
        /// panel's font.
        /// </summary>
        private void SetupList(ListBox list, Rectangle bounds) {
            list.Bounds=bounds; list.BorderStyle=BorderStyle.None; list.DrawMode=DrawMode.OwnerDrawFixed; list.ItemHeight=32; list.IntegralHeight=false; list.AccessibleName=list==hourList ? L("Hour","Uur") : L("Minute","Minuut");
            list.DrawItem += (s,e) => {
                if (e.Index<0) return;
                bool selected=(e.State & DrawItemState.Selected)!=0;
                using(var brush=new SolidBrush(selected ? palette.Accent : palette.Background)) e.Graphics.FillRectangle(brush,e.Bounds);
                TextRenderer.DrawText(e.Graphics,(string)list.Items[e.Index],Font,e.Bounds,selected ? palette.SelectedText : palette.Ink,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter);
                e.DrawFocusRectangle();
            };
        }
        /// <summary>
        /// Combines the draft's date, or today when there is none, with the chosen hour and minute.
        /// The date part is clamped to MinDate..MaxDate, and only its Date is kept before the time
        /// is added.
        /// </summary>
        private void SetTime() {
            var current=draft ?? DateTime.Today;
            if(current.Date<settings.MinDate.Date)current=settings.MinDate;
            if(current.Date>settings.MaxDate.Date)current=settings.MaxDate;
            draft=Dates.Normalize(current.Date.AddHours(hours).AddMinutes(minutes),settings.Mode);
            dateInput.Text=DraftText; Render();
        }
        private string DraftText {
            get { return IsRange ? Dates.FormatRange(draft,rangeEnd,settings) : Dates.Format(draft,settings); }
        }
        /// <summary>
        /// In range mode there are four cases. A week pick sets d..d+6. A shortcut sets a one-day
        /// range. A first grid click starts a one-day range and waits for the end. A second click
        /// orders the two dates, so clicking the 20th and then the 15th gives 15..20.
        /// </summary>
        private void Pick(DateTime d,bool wholeWeek,bool shortcut=false) {
            if(IsRange){
                if(wholeWeek){
                    draft=d.Date;rangeEnd=d.Date.AddDays(6);choosingEnd=false;
                }else if(shortcut){
                    draft=rangeEnd=d.Date;choosingEnd=false;
                }else if(!choosingEnd){
                    draft=rangeEnd=d.Date;choosingEnd=true;
                }else{
                    var first=draft.Value;
                    draft=d.Date<first ? d.Date : first;
                    rangeEnd=d.Date>first ? d.Date : first;choosingEnd=false;
                }
            }else draft=Dates.Normalize(d.Date.AddHours(hours).AddMinutes(minutes),settings.Mode);
            // week is kept only for whole-week picks. The grid then jumps to the picked date's
            // month.
            week=wholeWeek ? d.Date : null; month=new DateTime(d.Year,d.Month,1);
            dateInput.Text=DraftText; Render();
        }
        /// <summary>
        /// Reads the typed text as one date or a range, and shows an error when it cannot be
        /// parsed. A parsed value that differs from the current state drops the week selection.
        /// </summary>
        private bool ReadRange(){
            DateTime? first,second;
            if(!Dates.ParseRange(dateInput.Text,settings,out first,out second)){
                errors.SetError(dateInput,L("Enter one date or a range, for example 17-10-2026 or 17-10-2026 – 21-10-2026.","Voer één datum of een bereik in, bijvoorbeeld 17-10-2026 of 17-10-2026 – 21-10-2026.")); return false;
            }
            if (first!=draft || second!=rangeEnd) week=null;
            draft=first;rangeEnd=second;choosingEnd=false;return true;
        }
        /// <summary>
        /// Runs ShiftRange only as a test, discards its results, and needs both ends of the range
        /// to be set.
        /// </summary>
        private bool CanShift(int direction){
            DateTime start,end;
            return draft.HasValue && rangeEnd.HasValue &&
                Dates.ShiftRange(draft.Value,rangeEnd.Value,direction,settings,out start,out end);
        }
        /// <summary>
        /// Re-reads the text box first, so typed edits are shifted too. Returns false when the text
        /// cannot be parsed or ShiftRange refuses the shift, leaving state unchanged.
        /// </summary>
        internal bool ShiftDraft(int direction){
            if(!ReadRange()||!CanShift(direction))return false;
            DateTime start,end;
            Dates.ShiftRange(draft.Value,rangeEnd.Value,direction,settings,out start,out end);
            draft=start;rangeEnd=end;week=null;month=new DateTime(start.Year,start.Month,1);
            dateInput.Text=DraftText;Render();return true;
        }
        private void MoveMonth(int amount){
            // These bounds match the year list's 100..9998, so paging never moves past the first
            // or last year in the list.
            if(amount<0&&month==new DateTime(100,1,1))return;if(amount>0&&month==new DateTime(9998,12,1))return;
            month=month.AddMonths(amount);Render();
        }
        private void Render() {
            updating=true;
            try {
            if(settings.Mode!=PickerMode.Time) {
            // Setting these selections raises their change events, which updating blocks, so the
            // grid is redrawn explicitly here.
            monthBox.SelectedIndex=month.Month-1; yearBox.SelectedItem=month.Year; RenderCalendar();
            }
            if(settings.Mode==PickerMode.Time || settings.Mode==PickerMode.DateTime) {
            hourList.SelectedIndex=hours;
            // The list is rebuilt on each render with multiples of MinuteStep plus the current
            // minute, in ascending order. For example, step 15 with minute 7 gives 00, 07, 15, 30,
            // 45, so a value off the step still shows as selected.
            string[] minutesAvailable=Enumerable.Range(0,60).Where(m=>m%settings.MinuteStep==0||m==minutes).Select(m=>m.ToString("00")).ToArray();
            minuteList.Items.Clear(); minuteList.Items.AddRange(minutesAvailable); minuteList.SelectedItem=minutes.ToString("00");
            // Scrolls each list so the selected row sits about two rows below the top.
            hourList.TopIndex=Math.Max(0,hours-2);minuteList.TopIndex=Math.Max(0,minuteList.SelectedIndex-2);
            clock.Text=hours.ToString("00")+":"+minutes.ToString("00");
            }
            detail.Text=draft==null ? L("No date selected","Geen datum geselecteerd")
             : settings.Mode==PickerMode.Time ? L("24-hour time","24-uursnotatie")
             : draft.Value.ToString("dddd d MMMM yyyy",culture);
            // With a week selected, shows its ISO week number and first and last day in the
            // configured date format. Otherwise it shows the draft's ISO week, or a prompt when
            // there is no draft or only a time is picked.
            status.Text=week==null ? (draft==null || settings.Mode==PickerMode.Time ?
                L("Enter a value or choose from the calendar","Typ een waarde of kies in de kalender") :
                "ISO · "+L("Week ","Week ")+Dates.IsoWeek(draft.Value))
             : L("Week ","Week ")+Dates.IsoWeek(week.Value)+" · "+week.Value.ToString(Dates.NormalizeFormat(settings.DateFormat),culture)+
               " – "+week.Value.AddDays(6).ToString(Dates.NormalizeFormat(settings.DateFormat),culture);
            // Each redraw clears any earlier parse error next to the text box.
            errors.SetError(dateInput,"");
            if(IsRange){
                // The day count is inclusive. For example, the 10th to the 14th gives (14 − 10) +
                // 1 = 5 days.
                detail.Text=!choosingEnd && (draft==null || rangeEnd==null)
                 ? L("Choose a start and end date","Kies een begin- en einddatum")
                 : (choosingEnd ? L("1 day · Apply, or select an end date","1 dag · Toepassen, of kies een einddatum")
                  : (draft==rangeEnd ? L("1 day","1 dag")
                  : ((rangeEnd.Value-draft.Value).Days+1)+L(" days · inclusive"," dagen · inclusief begin en einde")));
                status.Text=L("Arrows move the entire period by its length","Pijlen verschuiven de hele periode met dezelfde lengte");
                previousRange.Enabled=CanShift(-1);nextRange.Enabled=CanShift(1);
            }
            } finally { updating=false; }
        }
        private void RenderCalendar() {
            if (settings.Mode==PickerMode.Time) return;
            days.SuspendLayout();
            try {
            // Clear only detaches controls, so each old label and button is disposed first, and
            // each header label's own font after it. Without this, every re-render would leak the
            // previous grid's controls and fonts.
            foreach (Control child in days.Controls.Cast<Control>().ToArray()) { Font own = child is Label ? child.Font : null; child.Dispose(); own?.Dispose(); }
            days.Controls.Clear();
            int offset=settings.ShowWeekNumbers ? 1 : 0;
            if(offset==1)days.Controls.Add(new Label{Text=L("Wk","Wk"),Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleCenter,ForeColor=palette.Muted,
                Font=new Font(popupFontFamily ?? "Segoe UI",11*dpiScale,popupFontStyle,GraphicsUnit.Pixel)},0,0);
            // DayOfWeek counts Sunday as 0, so (d + 1) % 7 puts Monday in the first column and
            // Sunday, 0, in the last.
            for(int d=0;d<7;d++) days.Controls.Add(new Label{Text=culture.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)((d+1)%7)),Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleCenter,ForeColor=palette.Muted,Margin=Padding.Empty,
                Font=new Font(popupFontFamily ?? "Segoe UI",11*dpiScale,popupFontStyle,GraphicsUnit.Pixel)},d+offset,0);
            // The six rows cover 42 consecutive days starting from this Monday, so days of the
            // neighbouring months appear in grey.
            DateTime monday=Dates.Monday(month);
            for(int row=0;row<6;row++) {
                DateTime rowStart=monday.AddDays(row*7);
                if(offset==1) {
                    int isoWeek=Dates.IsoWeek(rowStart);
                    // rowStart is declared inside the loop, so each week button's closure keeps
                    // its own row's date.
                    var weekButton=Button(isoWeek.ToString(),()=>Pick(rowStart,true)); weekButton.Dock=DockStyle.Fill; weekButton.Margin=new Padding(1,2,4,2);
                    weekButton.Fill=week!=null && week.Value==rowStart ? palette.Accent : palette.Header;
                    weekButton.Ink=week!=null && week.Value==rowStart ? palette.SelectedText : (IsClassic ? palette.Ink : palette.Accent);
                    // A week is selectable only if both its first and its seventh day are allowed.
                    weekButton.Enabled=Dates.Allowed(rowStart,settings)&&Dates.Allowed(rowStart.AddDays(6),settings);weekButton.AccessibleName=L("Select week ","Selecteer week ")+isoWeek;
                    days.Controls.Add(weekButton,0,row+1);
                }
                for(int n=0;n<7;n++) {
                    DateTime date=rowStart.AddDays(n);
                    var b=Button(date.Day.ToString(),()=>Pick(date,false));
                    // Day buttons are drawn round only for single-date picks, so week and range
                    // highlights read as continuous bands.
                    b.Dock=DockStyle.Fill; b.Margin=new Padding(1,2,1,2);b.Round=week==null && !IsRange;
                    b.Enabled=Dates.Allowed(date,settings);
                    bool selected=draft.HasValue && draft.Value.Date==date;
                    bool weekSelected=week!=null && date>=week.Value && date<=week.Value.AddDays(6);
                    b.Fill=selected && week==null ? palette.Accent : (weekSelected ? palette.Soft : palette.Background);
                    b.Ink=selected && week==null ? palette.SelectedText : (date.Month!=month.Month ? Color.Gray : palette.Ink);
                    if(IsRange){
                        // In range mode both ends get the accent colour and the days between get
                        // the soft fill, replacing the colours set above.
                        bool start=selected || rangeEnd==date,between=draft!=null && rangeEnd!=null && date>=draft.Value && date<=rangeEnd.Value;
                        b.Fill=start ? palette.Accent : (between ? palette.Soft : palette.Background);
                        b.Ink=start ? palette.SelectedText : (date.Month!=month.Month ? Color.Gray : palette.Ink);
                    }
                    if(date==DateTime.Today)b.Stroke=palette.Accent;
                    b.AccessibleName=date.ToString("D",culture)+(selected ? L(", selected",", geselecteerd") : "");
                    b.KeyDown += (s,e)=>{
                        int delta=e.KeyCode==Keys.Left ? -1 : e.KeyCode==Keys.Right ? 1 : e.KeyCode==Keys.Up ? -7 : e.KeyCode==Keys.Down ? 7 : 0;
                        // Arrow keys move the selection by 1 or 7 days. Pick re-renders the grid
                        // and disposes this button, so FocusDay finds the new button for the
                        // proposed date by its Tag. PageUp and PageDown change the month.
                        if(delta!=0){e.SuppressKeyPress=true;DateTime proposed=date.AddDays(delta);if(Dates.Allowed(proposed,settings)){Pick(proposed,false);FocusDay(proposed);}}
                        else if(e.KeyCode==Keys.Prior || e.KeyCode==Keys.Next){e.SuppressKeyPress=true;MoveMonth(e.KeyCode==Keys.Prior ? -1 : 1);}
                    };
                    // FocusDay matches on this Tag.
                    b.Tag=date; days.Controls.Add(b,n+offset,row+1);
                }
            }
            } finally { days.ResumeLayout(); }
        }
        private void FocusDay(DateTime date) {
            foreach (Control child in days.Controls)
                if (child.Tag is DateTime && (DateTime)child.Tag==date) { child.Focus(); break; }
        }
        /// <summary>
        /// In range mode, Applied receives draft and week, and the range end is read through
        /// RangeEnd. Otherwise the value comes from the typed text, not the draft, and on failure
        /// the text box keeps focus and shows the error.
        /// </summary>
        internal bool ApplyDraft() {
            if(IsRange){
                if(!ReadRange())return false;
                Applied?.Invoke(draft,week);return true;
            }
            DateTime? parsed;
            if (!Dates.Parse(dateInput.Text, settings, out parsed)) {
                errors.SetError(dateInput, L("Enter a valid value in the configured format and date range.","Voer een geldige waarde in het ingestelde formaat en datumbereik in."));
                dateInput.Focus(); return false;
            }
            // Editing the text to a different value drops the whole-week selection before Applied
            // is raised.
            if(parsed!=draft)week=null;
            draft=parsed; Applied?.Invoke(draft,week); return true;
        }
        protected override void Dispose(bool disposing) {
            if (disposing) errors?.Dispose();
            base.Dispose(disposing);
            // The scaled fonts are disposed after base.Dispose has disposed the child controls
            // that were using them.
            if (disposing) foreach (var font in scaledFonts) font.Dispose();
        }
    }
}
