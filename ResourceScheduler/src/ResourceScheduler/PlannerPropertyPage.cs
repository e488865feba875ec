/*
 * A COM property page that hosts a settings editor for one scheduler control inside the host's
 * page window. SetObjects picks the control, Activate builds the editor from the control's
 * exported settings and reparents its window, edits mark the page dirty and notify the site, and
 * Apply writes the edited settings back and saves them.
 */
using System;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("35770F49-887A-4F52-81AC-29E73BD5A292")]
    public sealed class PlannerPropertyPage : IPropertyPage
    {
        [DllImport("user32.dll")] static extern IntPtr SetParent(IntPtr child, IntPtr parent);
        IPropertyPageSite site; PlannerControl target; SettingsEditor editor; bool dirty;
        public void SetPageSite(IPropertyPageSite value) { site = value; }
        public void SetObjects(int count, object[] objects)
        {
            // Zero objects means deselection and clears the target.
            if (count == 0) { target = null; return; }
            if (count != 1 || objects == null || !(objects[0] is PlannerControl)) throw new ArgumentException("Select one Resource Scheduler control.");
            target = (PlannerControl)objects[0];
        }
        public void Activate(IntPtr parent, ref PageRect bounds, bool modal)
        {
            if (target == null) throw new InvalidOperationException("No scheduler selected.");
            editor = new SettingsEditor(target.ExportSettings());
            editor.Edited += delegate { dirty = true; site?.OnStatusChange(1); };
            // SetParent embeds the editor's window in the host's page window before it is sized
            // and shown.
            SetParent(editor.Handle, parent); Move(ref bounds); editor.Show();
        }
        public void Deactivate() { editor?.Dispose(); editor = null; }
        public void GetPageInfo(out PageInfo info)
        { info = new PageInfo { Size = Marshal.SizeOf(typeof(PageInfo)), Title = Marshal.StringToCoTaskMemUni("Planbord"), Width = 730, Height = 530 }; }
        public void Show(int command) { if (editor != null) editor.Visible = command != 0; }
        public void Move(ref PageRect r) { editor?.SetBounds(r.Left,r.Top,Math.Max(1,r.Right-r.Left),Math.Max(1,r.Bottom-r.Top)); }
        /// <summary>
        /// Returns 0 when there are unsaved edits and 1 otherwise.
        /// </summary>
        public int IsPageDirty() { return dirty ? 0 : 1; }
        public void Apply()
        { if (target != null && editor != null) { target.ApplySettings(editor.Value); target.SaveOleSettings(); dirty=false; site?.OnStatusChange(0); } }
        public void Help(string directory) { }
        public int TranslateAccelerator(IntPtr message) { return 1; }
    }
}
