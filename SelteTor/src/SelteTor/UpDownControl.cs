/*
 * A spin-button UserControl exposed to COM and ActiveX hosts that keeps an integer value inside a
 * range and changes it from arrow buttons, an auto-repeat timer, arrow keys, the mouse wheel or an
 * optional text box. Every value change passes through SetValue or Step, which raise Change,
 * UpClick and DownClick through Notify. Every setting change ends in Dirty, which repaints and,
 * when hosted as ActiveX, sets the framework's dirty bit through reflection. OLE calls arriving on
 * IUpDownOleObject are relayed by ForwardOle to the framework's internal IOleObject
 * implementation. SettingsData saves and restores the whole state as one pipe-separated string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelteTor
{
    /// <summary>
    /// Late-bound callers reach each member by its DispId, so these numbers must stay as they are
    /// once hosts have bound to them.
    /// </summary>
    [ComVisible(true), Guid("59DC2458-754D-45F8-9299-58B41045167B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUpDown
    {
        [DispId(0)] int Value { get; set; }
        [DispId(1)] int Min { get; set; }
        [DispId(2)] int Max { get; set; }
        [DispId(3)] int Increment { get; set; }
        [DispId(4)] bool Wrap { get; set; }
        [DispId(5)] bool Horizontal { get; set; }
        [DispId(6)] bool ShowValue { get; set; }
        [DispId(7)] string ThemeName { get; set; }
        [DispId(8)] bool Enabled { get; set; }
        [DispId(9)] bool ReadOnly { get; set; }
        [DispId(10)] void StepUp();
        [DispId(11)] void StepDown();
        [DispId(12)] void SetRange(int minimum, int maximum);
        [DispId(13)] string Version { get; }
        [DispId(14)] string SettingsData { get; set; }
        [DispId(15)] void ResizeToTwips(int widthTwips, int heightTwips);
    }

    /// <summary>
    /// No class interface is generated, so COM clients see only the listed interfaces; events are
    /// raised to sinks of IUpDownEvents.
    /// </summary>
    [ComVisible(true), Guid("9AB4E690-50BA-4B7A-A3CB-FFAE9DD2749F"), ProgId("DaldaNix.UpDown"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IUpDownAutomation)), ComSourceInterfaces(typeof(IUpDownEvents)), DefaultProperty("Value"), DefaultEvent("Change")]
    public sealed class UpDownControl : UserControl, IUpDownOleObject, ICustomQueryInterface, IUpDownChoices, IUpDownAutomation, IUpDown
    {
        /// <summary>
        /// The Windows Forms IOleObject interface is internal, so it is found by name on Control
        /// and its implementation map is used to reach the framework's methods through reflection.
        /// Mono's Control has no such interface: then both stay empty and forwarding fails.
        /// </summary>
        static readonly Type FrameworkOleInterface = typeof(Control).GetInterfaces().SingleOrDefault(t => t.Name == "IOleObject");
        /// <summary>
        /// When the interface is missing, the default mapping has null method arrays, so ForwardOle
        /// throws inside its try and returns that exception's HRESULT.
        /// </summary>
        static readonly InterfaceMapping FrameworkOleMap = FrameworkOleInterface == null ? default(InterfaceMapping) : typeof(Control).GetInterfaceMap(FrameworkOleInterface);
        /// <summary>
        /// Only a request for IUpDownOleObject's IID is answered here;
        /// CustomQueryInterfaceMode.Ignore builds the pointer without calling back into this
        /// method, and every other IID gets the runtime's default handling.
        /// </summary>
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr pointer)
        {
            pointer = IntPtr.Zero;
            if (iid != typeof(IUpDownOleObject).GUID) return CustomQueryInterfaceResult.NotHandled;
            pointer = Marshal.GetComInterfaceForObject(this, typeof(IUpDownOleObject), CustomQueryInterfaceMode.Ignore);
            return CustomQueryInterfaceResult.Handled;
        }
        /// <summary>
        /// Turns a raw argument pointer into the managed type the framework method expects: zero
        /// becomes null, IntPtr stays as is, interfaces and object become runtime-callable
        /// wrappers, and anything else is copied out as a structure.
        /// </summary>
        static object ReadNative(IntPtr p, Type type)
        {
            if (p == IntPtr.Zero) return null;
            if (type == typeof(IntPtr)) return p;
            if (type.IsInterface || type == typeof(object)) return Marshal.GetObjectForIUnknown(p);
            return Marshal.PtrToStructure(p, type);
        }
        /// <summary>
        /// Copies a managed out-value to the caller's pointer: an int as four bytes, a string as a
        /// new CoTaskMem Unicode buffer, an interface as a COM pointer for that type (IUnknown for
        /// object), and other types as a structure.
        /// </summary>
        static void WriteNative(IntPtr p, object value, Type type)
        {
            if (type == typeof(int)) Marshal.WriteInt32(p, (int)value);
            else if (type == typeof(string)) Marshal.WriteIntPtr(p, value == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni((string)value));
            else if (type.IsInterface || type == typeof(object)) Marshal.WriteIntPtr(p, value == null ? IntPtr.Zero : type == typeof(object) ? Marshal.GetIUnknownForObject(value) : Marshal.GetComInterfaceForObject(value, type));
            else Marshal.StructureToPtr(value, p, false);
        }
        /// <summary>
        /// Relays one IOleObject call by name: builds managed arguments from the native ones,
        /// invokes the framework's implementation on this control, writes out-values back through
        /// the caller's pointers and returns an HRESULT, with 0 meaning success.
        /// </summary>
        int ForwardOle(string name, params object[] native)
        {
            try
            {
                // An unknown name gives index -1, so the next line throws and the catch turns that
                // into an error HRESULT.
                int index = Array.FindIndex(FrameworkOleMap.InterfaceMethods, m => m.Name == name);
                var method = FrameworkOleMap.TargetMethods[index];
                var parameters = method.GetParameters();
                var args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    // By-ref slots start as null for the framework to fill; a raw pointer given
                    // for a non-IntPtr parameter is read into that type, while ints and strings
                    // pass through unchanged.
                    if (type.IsByRef) args[i] = null;
                    else args[i] = native[i] is IntPtr && type != typeof(IntPtr) ? ReadNative((IntPtr)native[i], type) : native[i];
                }
                // Reflection wraps any exception thrown by the target in
                // TargetInvocationException; the catch below unwraps it.
                object result = method.Invoke(this, args);
                for (int i = 0; i < args.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    // Only by-ref parameters are written back, plus GetExtent's second argument:
                    // that object was copied out of native memory by PtrToStructure, so the size
                    // the framework fills in reaches the caller only through this copy.
                    if (type.IsByRef) WriteNative((IntPtr)native[i], args[i], type.GetElementType());
                    else if (name == "GetExtent" && i == 1) WriteNative((IntPtr)native[i], args[i], type);
                }
                // The framework's GetClientSite hands the site back as its return value, so it is
                // stored through the caller's pointer and success is reported.
                if (name == "GetClientSite") { WriteNative((IntPtr)native[0], result, method.ReturnType); return 0; }
                // A void or non-int return is reported as success.
                return result is int ? (int)result : 0;
            }
            catch (Exception ex)
            {
                // The inner exception's HRESULT is returned so the host sees the framework's own
                // error rather than the reflection wrapper's.
                return Marshal.GetHRForException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
            }
        }
        /// <summary>
        /// Each wrapper passes its arguments in the framework method's parameter order, because
        /// ForwardOle matches them by position.
        /// </summary>
        int IUpDownOleObject.SetClientSite(IntPtr p) { return ForwardOle("SetClientSite", p); }
        int IUpDownOleObject.GetClientSite(IntPtr p) { return ForwardOle("GetClientSite", p); }
        int IUpDownOleObject.SetHostNames(string a, string b) { return ForwardOle("SetHostNames", a, b); }
        int IUpDownOleObject.Close(int n) { return ForwardOle("Close", n); }
        int IUpDownOleObject.SetMoniker(int n, IntPtr p) { return ForwardOle("SetMoniker", n, p); }
        int IUpDownOleObject.GetMoniker(int a, int b, IntPtr p) { return ForwardOle("GetMoniker", a, b, p); }
        int IUpDownOleObject.InitFromData(IntPtr p, int a, int b) { return ForwardOle("InitFromData", p, a, b); }
        int IUpDownOleObject.GetClipboardData(int n, IntPtr p) { return ForwardOle("GetClipboardData", n, p); }
        int IUpDownOleObject.DoVerb(int verb, IntPtr msg, IntPtr site, int index, IntPtr parent, IntPtr rect) { return ForwardOle("DoVerb", verb, msg, site, index, parent, rect); }
        int IUpDownOleObject.EnumVerbs(IntPtr p) { return ForwardOle("EnumVerbs", p); }
        int IUpDownOleObject.OleUpdate() { return ForwardOle("OleUpdate"); }
        int IUpDownOleObject.IsUpToDate() { return ForwardOle("IsUpToDate"); }
        int IUpDownOleObject.GetUserClassID(IntPtr p) { return ForwardOle("GetUserClassID", p); }
        int IUpDownOleObject.GetUserType(int n, IntPtr p) { return ForwardOle("GetUserType", n, p); }
        /// <summary>
        /// The framework's ActiveX state object is reached through reflection so that its
        /// inPlaceActive and inPlaceVisible bits can be cleared for the duration of the call,
        /// making the framework's SetExtent run as if the control were neither in-place active nor
        /// visible.
        /// </summary>
        int IUpDownOleObject.SetExtent(int n, IntPtr p)
        {
            const BindingFlags A = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            object state = typeof(Control).GetProperty("ActiveXInstance", A).GetValue(this, null);
            var type = state.GetType();
            var field = type.GetField("activeXState", A);
            // These static fields hold bit masks, which the BitVector32 int indexer takes
            // directly.
            int inPlaceActive = (int)type.GetField("inPlaceActive", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            int inPlaceVisible = (int)type.GetField("inPlaceVisible", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // BitVector32 is a struct, so each change must be stored back with SetValue to reach
            // the state object.
            var bits = (System.Collections.Specialized.BitVector32)field.GetValue(state);
            bool wasActive = bits[inPlaceActive], wasVisible = bits[inPlaceVisible];
            bits[inPlaceActive] = false; bits[inPlaceVisible] = false; field.SetValue(state, bits);
            // The finally block rereads the state before restoring, so bits the framework changed
            // during SetExtent are kept and only the two cleared bits return to their earlier
            // values, even when the call fails.
            try { return ForwardOle("SetExtent", n, p); }
            finally { bits = (System.Collections.Specialized.BitVector32)field.GetValue(state); bits[inPlaceActive] = wasActive; bits[inPlaceVisible] = wasVisible; field.SetValue(state, bits); }
        }
        int IUpDownOleObject.GetExtent(int n, IntPtr p) { return ForwardOle("GetExtent", n, p); }
        int IUpDownOleObject.Advise(IntPtr p, IntPtr c) { return ForwardOle("Advise", p, c); }
        int IUpDownOleObject.Unadvise(int n) { return ForwardOle("Unadvise", n); }
        int IUpDownOleObject.EnumAdvise(IntPtr p) { return ForwardOle("EnumAdvise", p); }
        int IUpDownOleObject.GetMiscStatus(int n, IntPtr p) { return ForwardOle("GetMiscStatus", n, p); }
        int IUpDownOleObject.SetColorScheme(IntPtr p) { return ForwardOle("SetColorScheme", p); }
        /// <summary>
        /// The enum choice is stored as its theme name, so Theme and ThemeName always read the same
        /// setting, and the setter normalises the name through ThemeName.
        /// </summary>
        UpDownThemeChoice IUpDownChoices.Theme
        {
            get { return DaldaNix.AutomationChoices.Read<UpDownThemeChoice>(ThemeName); }
            set { ThemeName = DaldaNix.AutomationChoices.Name(value); }
        }
        /// <summary>
        /// Blocks a second About box while one is open.
        /// </summary>
        bool showingAbout;

        public event UpDownEventHandler Change;
        public event UpDownEventHandler UpClick;
        public event UpDownEventHandler DownClick;

        /// <summary>
        /// current starts at 0 inside the default 0..100 range; pressed and hover hold +1 for the
        /// up button, -1 for the down button and 0 for neither, as returned by Hit.
        /// </summary>
        int current, minimum, maximum = 100, increment = 1, pressed, hover;
        /// <summary>
        /// loading is set while settings are restored, so SetValue raises no Change and Dirty only
        /// repaints.
        /// </summary>
        bool wrap, horizontal, showValue, readOnly, loading;
        string theme = "Turquoise";
        /// <summary>
        /// Auto-repeat timer: the first tick comes 400 ms after a press, and later ticks every 65
        /// ms.
        /// </summary>
        readonly Timer repeat = new Timer();
        readonly TextBox editor = new TextBox();

        public UpDownControl()
        {
            // Selectable lets the control take focus on click, which keyboard and wheel stepping
            // need.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(28, 44);
            BackColor = Color.White;
            Font = new Font("Segoe UI", 10F);
            AccessibleName = "UpDown";
            AccessibleRole = AccessibleRole.SpinButton;
            editor.BorderStyle = BorderStyle.None;
            editor.TextAlign = HorizontalAlignment.Center;
            editor.Visible = false;
            editor.Text = "0";
            editor.AccessibleName = "Value";
            // Enter commits the typed value without a beep; other keys go to HandleKey, so arrows
            // still step while the text box has focus.
            editor.KeyDown += (s,e) => { if (e.KeyCode == Keys.Return) { CommitText(); e.SuppressKeyPress = true; } else HandleKey(e); };
            editor.Leave += (s,e) => CommitText();
            Controls.Add(editor);
            // Each tick keeps the fast interval and steps only while the cursor is still over the
            // pressed button, so dragging off pauses repeating and moving back resumes it; for
            // example, a press steps at once, again at 400 ms, then every 65 ms.
            repeat.Tick += (s,e) => { repeat.Interval = 65; if (pressed != 0 && Hit(PointToClient(Cursor.Position)) == pressed) Step(pressed); };
        }
        [DllImport("user32.dll")] static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Re-invokes itself on the UI thread, then wraps the host's active window in a
        /// NativeWindow so it owns the dialog, falling back to this control; the handle is released
        /// afterwards without destroying the host window.
        /// </summary>
        public void AboutBox()
        {
            if (InvokeRequired) { Invoke(new Action(AboutBox)); return; }
            if (showingAbout) return;
            showingAbout = true;
            var owner = new NativeWindow();
            IntPtr parent = GetActiveWindow();
            try
            {
                if (parent != IntPtr.Zero) owner.AssignHandle(parent);
                DaldaNix.Branding.ShowAbout(parent != IntPtr.Zero ? owner : this, "UpDown Control", "A precise number spinner for Microsoft Access. Use vertical or horizontal arrows, an optional value field, configurable steps and ranges, wrap-around and ten colour themes. Connect Change, UpClick and DownClick directly to your VBA.", new Version(Version));
            }
            finally { if (parent != IntPtr.Zero) owner.ReleaseHandle(); showingAbout = false; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(0)]
        public int Value
        {
            get { return current; }
            // Unlike SetRange, which clamps, an out-of-range value is rejected.
            set { if (value < minimum || value > maximum) throw new ArgumentOutOfRangeException("value"); SetValue(value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(0)]
        public int Min
        {
            get { return minimum; }
            // Both bounds go through SetRange, so the order matters: to move 0..100 to 200..300,
            // setting Min first throws because 200 exceeds Max, while setting Max first succeeds.
            set { SetRange(value, maximum); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(100)]
        public int Max
        {
            get { return maximum; }
            set { SetRange(minimum, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(1)]
        public int Increment
        {
            get { return increment; }
            // A zero or negative step is rejected, so every step moves the value at least one unit
            // in its direction before the limits apply.
            set { if (value <= 0) throw new ArgumentOutOfRangeException("value"); increment = value; Dirty(); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false)]
        public bool Wrap { get { return wrap; } set { wrap = value; Dirty(); } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false)]
        public bool Horizontal { get { return horizontal; } set { horizontal = value; LayoutEditor(); Dirty(); } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false)]
        public bool ShowValue { get { return showValue; } set { showValue = value; editor.Visible = value; LayoutEditor(); Dirty(); } }

        /// <summary>
        /// Stops any auto-repeat already running, and the editor follows the same read-only state.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(false)]
        public bool ReadOnly { get { return readOnly; } set { readOnly = value; editor.ReadOnly = value; StopRepeat(); Dirty(); } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue("Turquoise")]
        public string ThemeName { get { return theme; } set { theme = DaldaNix.ControlThemes.Normalize(value); Dirty(); } }

        /// <summary>
        /// AboutBox parses this string with System.Version, so it must stay in dotted numeric form.
        /// </summary>
        [Browsable(false)]
        public string Version { get { return "1.0.1"; } }

        /// <summary>
        /// The current value is clamped into the new range, so with range 0..100 and value 80,
        /// SetRange(0, 50) makes the value 50 and raises Change.
        /// </summary>
        public void SetRange(int minimum, int maximum)
        {
            if (minimum > maximum) throw new ArgumentException("Minimum must not exceed maximum.");
            this.minimum = minimum; this.maximum = maximum;
            SetValue(Math.Max(minimum, Math.Min(maximum, current))); Dirty();
        }
        public void StepUp() { Step(1); }
        public void StepDown() { Step(-1); }
        public void ResizeToTwips(int widthTwips, int heightTwips)
        {
            // 1440 twips make one inch, so at 96 DPI a width of 420 twips gives 420 * 96 / 1440 =
            // 28 pixels.
            if (widthTwips < 120 || heightTwips < 120) throw new ArgumentOutOfRangeException("Control dimensions must be at least 120 twips.");
            using (Graphics g = CreateGraphics()) ClientSize = new Size((int)Math.Round(widthTwips * g.DpiX / 1440.0), (int)Math.Round(heightTwips * g.DpiY / 1440.0));
            Dirty();
        }
        /// <summary>
        /// An unchanged value is a no-op, so setting the same number raises no Change; the editor
        /// text uses the current culture.
        /// </summary>
        void SetValue(int value)
        {
            if (current == value) return;
            current = value; editor.Text = current.ToString(CultureInfo.CurrentCulture); Dirty();
            if (!loading) Notify(Change);
        }
        /// <summary>
        /// Ignored when disabled or read-only. The sum is computed in long so a large increment
        /// cannot overflow int. Crossing a limit clamps, or with Wrap jumps to the other end: with
        /// range 0..10, step 3 and value 9, a step up gives 10, or 0 with Wrap. UpClick or
        /// DownClick fires even when the value stayed at a limit.
        /// </summary>
        void Step(int direction)
        {
            if (!Enabled || readOnly) return;
            long next = current + (long)direction * increment;
            if (next > maximum) next = wrap ? minimum : maximum;
            if (next < minimum) next = wrap ? maximum : minimum;
            SetValue((int)next);
            Notify(direction > 0 ? UpClick : DownClick);
        }
        /// <summary>
        /// Handlers run one by one. A COMException with this code thrown by a handler whose target
        /// is a COM object is swallowed and the next handler still runs; any other exception
        /// propagates and skips the remaining handlers.
        /// </summary>
        static void Notify(UpDownEventHandler handlers)
        {
            if (handlers == null) return;
            foreach (UpDownEventHandler handler in handlers.GetInvocationList())
                try { handler(); }
                catch (COMException ex) when (ex.ErrorCode == -2147418113 && handler.Target != null && Marshal.IsComObject(handler.Target))
                {
                }
        }
        /// <summary>
        /// Text that does not parse, is out of range, or arrives while read-only or disabled is
        /// dropped, and the box is reset to the current value; with range 0..100, typing 150
        /// restores the old number.
        /// </summary>
        void CommitText()
        {
            int value;
            if (!readOnly && Enabled && int.TryParse(editor.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value) && value >= minimum && value <= maximum) SetValue(value);
            editor.Text = current.ToString(CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Vertical layout puts Up in the top half of the right-hand column; horizontal layout puts
        /// it at the right end.
        /// </summary>
        Rectangle UpRect { get { return horizontal ? new Rectangle(Width - ButtonWidth, 0, ButtonWidth, Height) : new Rectangle(Width - ButtonWidth, 0, ButtonWidth, Height / 2); } }
        /// <summary>
        /// In vertical layout the lower button gets Height - Height / 2, so odd heights leave no
        /// gap: at a height of 45, Up covers rows 0-21 and Down covers rows 22-44.
        /// </summary>
        Rectangle DownRect { get { return horizontal ? new Rectangle(0, 0, ButtonWidth, Height) : new Rectangle(Width - ButtonWidth, Height / 2, ButtonWidth, Height - Height / 2); } }
        /// <summary>
        /// Without the value field the buttons fill the control; with it they are capped at 28
        /// pixels, so a horizontal control 120 pixels wide gets Math.Min(28, 40) = 28.
        /// </summary>
        int ButtonWidth { get { return showValue ? Math.Min(28, Math.Max(1, horizontal ? Width / 3 : Width / 2)) : (horizontal ? Width / 2 : Width); } }
        /// <summary>
        /// Up is tested first, so a point inside both rectangles counts as Up.
        /// </summary>
        int Hit(Point p) { return UpRect.Contains(p) ? 1 : (DownRect.Contains(p) ? -1 : 0); }
        /// <summary>
        /// The editor sits between the two buttons in horizontal mode or to the left of the column
        /// in vertical mode, is centred vertically at least 2 pixels down, and leaves 8 pixels of
        /// padding: at a width of 120 with horizontal buttons 28 wide, it starts at x 31 and is 120
        /// - 56 - 8 = 56 wide.
        /// </summary>
        void LayoutEditor() { if (editor == null) return; editor.Font = Font; editor.Bounds = new Rectangle(horizontal ? ButtonWidth + 3 : 4, Math.Max(2, (Height - editor.PreferredHeight) / 2), Math.Max(1, Width - ButtonWidth * (horizontal ? 2 : 1) - 8), editor.PreferredHeight); Invalidate(); }
        protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutEditor(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); LayoutEditor(); }
        /// <summary>
        /// Disabling stops any running auto-repeat.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); if (!Enabled) StopRepeat(); Invalidate(); }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e); if (e.Button != MouseButtons.Left || readOnly) return;
            // Mouse capture is taken only when a button is hit, so the MouseUp arrives even if the
            // button is released outside the control; the first step is immediate, and repeating
            // starts after 400 ms.
            Focus(); pressed = Hit(e.Location); Capture = pressed != 0;
            if (pressed != 0) { Step(pressed); repeat.Interval = 400; repeat.Start(); Invalidate(); }
        }
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); StopRepeat(); Capture = false; }
        /// <summary>
        /// Losing capture to another window stops repeating, just as a MouseUp does.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e) { base.OnMouseCaptureChanged(e); if (!Capture) StopRepeat(); }
        void StopRepeat() { repeat.Stop(); pressed = 0; Invalidate(); }
        protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); hover = Hit(e.Location); Invalidate(); }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); hover = 0; Invalidate(); }
        /// <summary>
        /// Arrow keys are claimed as input keys, so they reach OnKeyDown instead of moving focus.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return (keyData & Keys.KeyCode) == Keys.Up || (keyData & Keys.KeyCode) == Keys.Down || (keyData & Keys.KeyCode) == Keys.Left || (keyData & Keys.KeyCode) == Keys.Right || base.IsInputKey(keyData);
        }
        /// <summary>
        /// Left and Right step only in horizontal layout; in vertical layout they are ignored.
        /// </summary>
        void HandleKey(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || (horizontal && e.KeyCode == Keys.Right)) { StepUp(); e.SuppressKeyPress = true; }
            if (e.KeyCode == Keys.Down || (horizontal && e.KeyCode == Keys.Left)) { StepDown(); e.SuppressKeyPress = true; }
        }
        protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); HandleKey(e); }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Wheel steps apply only while the control or its editor has focus.
            if (!ContainsFocus) return;
            if (e.Delta > 0) StepUp(); else if (e.Delta < 0) StepDown();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            DaldaNix.ControlPalette p = DaldaNix.ControlThemes.Get(theme);
            // The editor's colours are set on each paint, so theme and Enabled changes reach it.
            e.Graphics.Clear(p.Background); editor.BackColor = p.Background; editor.ForeColor = Enabled ? p.Text : p.Muted;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            PaintButton(e.Graphics, UpRect, 1, p); PaintButton(e.Graphics, DownRect, -1, p);
            using (Pen border = new Pen(Focused ? p.Accent : p.Border)) e.Graphics.DrawRectangle(border, 0, 0, Math.Max(0, Width - 1), Math.Max(0, Height - 1));
        }
        void PaintButton(Graphics g, Rectangle rect, int direction, DaldaNix.ControlPalette p)
        {
            // A button is drawn disabled at its limit unless Wrap is on, which matches when Step
            // can still change the value.
            bool enabled = Enabled && !readOnly && (wrap || (direction > 0 ? current < maximum : current > minimum));
            using (SolidBrush brush = new SolidBrush(pressed == direction && enabled ? p.Selection : hover == direction && enabled ? p.Header : p.Surface)) g.FillRectangle(brush, rect);
            // Each arrow is a chevron centred on its button; the sign of direction flips it
            // between up and down, or right and left.
            float x = rect.Left + rect.Width / 2f, y = rect.Top + rect.Height / 2f;
            using (Pen pen = new Pen(enabled ? p.Accent : p.Muted, 1.7f))
                if (horizontal) g.DrawLines(pen, new[] { new PointF(x - direction * 2, y - 4), new PointF(x + direction * 2, y), new PointF(x - direction * 2, y + 4) });
                else g.DrawLines(pen, new[] { new PointF(x - 4, y + direction * 2), new PointF(x, y - direction * 2), new PointF(x + 4, y + direction * 2) });
        }
        [Browsable(false)]
        public string SettingsData
        {
            // Format version 1 with ten fields, for example
            // "1|0|100|0|1|False|False|False|False|Turquoise"; the numbers use invariant culture,
            // and the booleans become True or False, which bool.Parse reads back.
            get { return string.Join("|", "1", minimum.ToString(CultureInfo.InvariantCulture), maximum.ToString(CultureInfo.InvariantCulture), current.ToString(CultureInfo.InvariantCulture), increment.ToString(CultureInfo.InvariantCulture), wrap, horizontal, showValue, readOnly, theme); }
            set
            {
                // A null or empty string is ignored and leaves all settings unchanged.
                if (string.IsNullOrEmpty(value)) return; string[] parts = value.Split('|');
                if (parts.Length != 10 || parts[0] != "1") throw new ArgumentException("Invalid settings version.");
                // All fields are parsed and checked before any is assigned, so a malformed or
                // inconsistent string throws and leaves the control as it was.
                int lower = int.Parse(parts[1], CultureInfo.InvariantCulture), upper = int.Parse(parts[2], CultureInfo.InvariantCulture), number = int.Parse(parts[3], CultureInfo.InvariantCulture), step = int.Parse(parts[4], CultureInfo.InvariantCulture);
                bool wraps = bool.Parse(parts[5]), isHorizontal = bool.Parse(parts[6]), showsValue = bool.Parse(parts[7]), isReadOnly = bool.Parse(parts[8]); string themeName = DaldaNix.ControlThemes.Normalize(parts[9]);
                if (lower > upper || number < lower || number > upper || step <= 0) throw new ArgumentException("Invalid settings range.");
                // The fields are assigned directly, bypassing the property setters, so no Change
                // or click event fires; Dirty runs once after loading is cleared.
                loading = true; try { minimum = lower; maximum = upper; current = number; increment = step; wrap = wraps; horizontal = isHorizontal; showValue = showsValue; readOnly = isReadOnly; theme = themeName; editor.Visible = showsValue; editor.ReadOnly = isReadOnly; editor.Text = number.ToString(CultureInfo.CurrentCulture); LayoutEditor(); }
                finally { loading = false; }
                Dirty();
            }
        }
        /// <summary>
        /// Always true, so the designer writes SettingsData even when it matches the defaults.
        /// </summary>
        public bool ShouldSerializeSettingsData() { return true; }
        /// <summary>
        /// Repaints, then, unless loading, sets the framework's isDirty bit when the control is
        /// hosted as ActiveX so the host knows there are changes to save; outside ActiveX, or where
        /// IsActiveX cannot be found, it only repaints.
        /// </summary>
        void Dirty()
        {
            Invalidate(); if (loading) return;
            const BindingFlags A = BindingFlags.Instance | BindingFlags.NonPublic;
            if (!(typeof(Control).GetProperty("IsActiveX", A)?.GetValue(this, null) is true)) return;
            object state = typeof(Control).GetProperty("ActiveXInstance", A).GetValue(this, null);
            var field = state.GetType().GetField("activeXState", A); var v = (System.Collections.Specialized.BitVector32)field.GetValue(state);
            v[(int)state.GetType().GetField("isDirty", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)] = true; field.SetValue(state, v);
        }
        /// <summary>
        /// The notification is captured before invalidating; an error it recognises as a
        /// disconnected view is swallowed after Forget, and any other error propagates.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            DaldaNix.ActiveXViewNotifications.Notification notification = DaldaNix.ActiveXViewNotifications.Capture(this);
            try { base.OnInvalidated(e); }
            catch (Exception error) when (notification.IsDisconnected(error)) { notification.Forget(); }
        }
        /// <summary>
        /// The timer is disposed with the control, so no tick can run after disposal.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) repeat.Dispose(); base.Dispose(disposing); }
    }
}
