/*
 * Declares the COM-facing contract of a sidebar control. It has enums for style, theme and action
 * choices, and dual interfaces whose fixed GUIDs and DispIds let both early-bound and late-bound
 * callers reach the control. It also has IUnknown-only imported interfaces that restate existing
 * COM interfaces by IID, an IDispatch event interface with a matching delegate, and sequential
 * structs for property-page data. Nothing here holds state or runs logic. Callers bind to these
 * identifiers, so changing a GUID, a DispId, an enum value or the member order of an imported
 * interface breaks existing clients.
 */
using System;
using System.Runtime.InteropServices;

namespace AccessSidebar
{
    /// <summary>
    /// COM callers see the numeric values, Modern as 0 and Classic as 1. Reordering the members
    /// would change what stored or passed numbers mean.
    /// </summary>
    [ComVisible(true)]
    public enum SidebarStyleChoice
    {
        Modern,
        Classic
    }

    /// <summary>
    /// Values count up from zero, so Turquoise is 0, Ocean is 1 and Graphite is 9.
    /// </summary>
    [ComVisible(true)]
    public enum SidebarThemeChoice
    {
        Turquoise,
        Ocean,
        Cobalt,
        Emerald,
        Olive,
        Amethyst,
        Bordeaux,
        Terracotta,
        Amber,
        Graphite,
        /// <summary>
        /// The explicit 11 restarts the count, so Light is 12, Warm is 13 and Sand is 20. No member
        /// has the value 10.
        /// </summary>
        Dark = 11,
        Light,
        Warm,
        White,
        Jade,
        Mos,
        Slate,
        Lavender,
        /// <summary>
        /// This Modern is 19 in SidebarThemeChoice. It is a different enum member from
        /// SidebarStyleChoice.Modern, which is 0.
        /// </summary>
        Modern,
        Sand
    }

    /// <summary>
    /// Form is 0 and Report is 1.
    /// </summary>
    [ComVisible(true)]
    public enum SidebarActionChoice
    {
        Form,
        Report
    }

    /// <summary>
    /// Dual interfaces are reachable through both a vtable and IDispatch. The DispId attributes fix
    /// the numbers that late-bound callers use for each member.
    /// </summary>
    [Guid("513376D9-4D9E-4839-94FA-B73D74905168")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarControl
    {
        [DispId(1)] string ComponentVersion { get; }
    }

    [Guid("639DDBA0-C123-4689-874D-57B3588C094A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarIconPicker
    {
        [DispId(1)] void ClearIconPickerItems();
        /// <summary>
        /// Each call takes an item key, its caption and the icon key it currently shows.
        /// SelectedIconItemKey and SelectedIconKey are the read side of the same pair of keys.
        /// </summary>
        [DispId(2)] void AddIconPickerItem(string itemKey, string caption, string currentIconKey);
        [DispId(3)] bool ShowIconPicker();
        [DispId(4)] string SelectedIconItemKey { get; }
        [DispId(5)] string SelectedIconKey { get; }
    }

    [Guid("FBB3BF15-9269-45D9-9C7C-BD9D996C3012")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarDiagnostics
    {
        [DispId(1)] string GetLayoutInfo();
    }

    [Guid("6281C47F-A9E0-47D4-9DC5-317779F69362")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarPresentation
    {
        [DispId(1)] bool CaptionsBelow { get; set; }
    }

    [Guid("67992299-5A86-484D-871E-BA0CD8F7FE83")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarLayout
    {
        /// <summary>
        /// Both sizes are in twips, where 1440 twips make one inch. A 2880 by 7200 call therefore
        /// asks for 2 by 5 inches.
        /// </summary>
        [DispId(1)] void ResizeToTwips(int widthTwips, int heightTwips);
    }

    [Guid("4701C70D-F9F2-4B5C-A49A-29A0D28EAE67")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarMenu
    {
        /// <summary>
        /// The member names describe a batch: begin, add items, then end or cancel. This interface
        /// fixes only their DispIds and signatures.
        /// </summary>
        [DispId(1)] void BeginMenuUpdate();
        [DispId(2)] void AddMenuItem(string key, string caption, string iconKey, string actionType, string objectName);
        [DispId(3)] void EndMenuUpdate();
        [DispId(4)] void CancelMenuUpdate();
        /// <summary>
        /// GetActionType and GetObjectName take the same key that AddMenuItem received. They return
        /// the actionType and objectName strings that AddMenuItem accepts.
        /// </summary>
        [DispId(5)] string GetActionType(string key);
        [DispId(6)] string GetObjectName(string key);
    }

    [Guid("DD339DDE-0123-4763-96CE-CC0C790656D2")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarMenuEditing
    {
        /// <summary>
        /// Icons here are passed as numbers, while AddMenuItem and AddPanelItem take string icon
        /// keys. ISidebarIconLibrary declares IconNumber and IconKey, each taking one form and
        /// returning the other.
        /// </summary>
        [DispId(1)] void RemovePanel(string panelKey);
        [DispId(2)] void RemovePanelItem(string itemKey);
        [DispId(3)] void RenamePanel(string panelKey, string caption);
        [DispId(4)] void RenamePanelItem(string itemKey, string caption);
        [DispId(5)] void SetPanelIcon(string panelKey, int iconNumber);
        [DispId(6)] void SetPanelItemIcon(string itemKey, int iconNumber);
    }

    /// <summary>
    /// ComImport with a fixed IID makes the runtime treat this as an existing COM interface with
    /// that identity. Methods are called by vtable slot, so their declared order must not change.
    /// </summary>
    [ComImport]
    [Guid("00000112-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ISidebarOleObject
    {
        /// <summary>
        /// PreserveSig returns each HRESULT as a plain int instead of throwing on failure. Callers
        /// must check the value themselves. IntPtr parameters pass raw pointers with no marshaling.
        /// </summary>
        [PreserveSig] int SetClientSite(IntPtr site);
        [PreserveSig] int GetClientSite(IntPtr site);
        [PreserveSig] int SetHostNames(IntPtr app, IntPtr obj);
        [PreserveSig] int Close(uint option);
        [PreserveSig] int SetMoniker(uint which, IntPtr moniker);
        [PreserveSig] int GetMoniker(uint assign, uint which, IntPtr moniker);
        [PreserveSig] int InitFromData(IntPtr data, int creation, uint reserved);
        [PreserveSig] int GetClipboardData(uint reserved, IntPtr data);
        [PreserveSig] int DoVerb(int verb, IntPtr message, IntPtr site, int index, IntPtr parent, IntPtr rect);
        [PreserveSig] int EnumVerbs(IntPtr verbs);
        [PreserveSig] int Update();
        [PreserveSig] int IsUpToDate();
        [PreserveSig] int GetUserClassID(IntPtr clsid);
        [PreserveSig] int GetUserType(uint form, IntPtr type);
        [PreserveSig] int SetExtent(uint aspect, IntPtr size);
        [PreserveSig] int GetExtent(uint aspect, IntPtr size);
        [PreserveSig] int Advise(IntPtr sink, IntPtr connection);
        [PreserveSig] int Unadvise(uint connection);
        [PreserveSig] int EnumAdvise(IntPtr enumerator);
        [PreserveSig] int GetMiscStatus(uint aspect, IntPtr status);
        [PreserveSig] int SetColorScheme(IntPtr palette);
    }

    [Guid("6E26EAB1-4B58-472B-8F06-D830CF17E968")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarPanels
    {
        [DispId(1)] string PanelTableName { get; set; }
        [DispId(2)] void BeginPanelUpdate();
        [DispId(3)] void AddPanel(string key, string caption);
        [DispId(4)] void AddPanelItem(string panelKey, string itemKey, string caption, string iconKey, string actionType, string objectName);
    }

    /// <summary>
    /// This is another imported IUnknown interface, matched by IID and slot order. Its int results
    /// are raw HRESULTs.
    /// </summary>
    [ComImport]
    [Guid("0000010A-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ISidebarPersistStorage
    {
        [PreserveSig] int GetClassID(out Guid id);
        [PreserveSig] int IsDirty();
        [PreserveSig] int InitNew(IntPtr storage);
        [PreserveSig] int Load(IntPtr storage);
        [PreserveSig] int Save(IntPtr storage, int sameAsLoad);
        [PreserveSig] int SaveCompleted(IntPtr storage);
        [PreserveSig] int HandsOffStorage();
    }

    /// <summary>
    /// GetClassID is the only member here with a marshaled out value. Load and Save take raw
    /// pointers.
    /// </summary>
    [ComImport]
    [Guid("37D84F60-42CB-11CE-8135-00AA004BB851")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ISidebarPersistPropertyBag
    {
        [PreserveSig] int GetClassID(out Guid id);
        [PreserveSig] int InitNew();
        [PreserveSig] int Load(IntPtr bag, IntPtr errorLog);
        [PreserveSig] int Save(IntPtr bag, int clearDirty, int allProperties);
    }

    /// <summary>
    /// InitNew is declared last, so it occupies the final vtable slot of this interface.
    /// </summary>
    [ComImport]
    [Guid("7FD52380-4E07-101B-AE2D-08002B2EC713")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ISidebarPersistStream
    {
        [PreserveSig] int GetClassID(out Guid id);
        [PreserveSig] int IsDirty();
        [PreserveSig] int Load(IntPtr stream);
        [PreserveSig] int Save(IntPtr stream, int clearDirty);
        [PreserveSig] int GetSizeMax(IntPtr size);
        [PreserveSig] int InitNew();
    }

    /// <summary>
    /// Slot order defines this interface. PageRect and PageInfo are marshaled by their sequential
    /// field layout.
    /// </summary>
    [ComImport]
    [Guid("B196B28D-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ISidebarPropertyPage
    {
        [PreserveSig] int SetPageSite(IPropertyPageSite site);
        /// <summary>
        /// The ref PageRect is passed as a pointer to the caller's rectangle, and the int modal
        /// flag stays an int.
        /// </summary>
        [PreserveSig] int Activate(IntPtr parent, ref PageRect rect, int modal);
        [PreserveSig] int Deactivate();
        [PreserveSig] int GetPageInfo(out PageInfo info);
        [PreserveSig] int SetObjects(uint count, IntPtr objects);
        [PreserveSig] int Show(uint command);
        [PreserveSig] int Move(ref PageRect rect);
        [PreserveSig] int IsPageDirty();
        [PreserveSig] int Apply();
        /// <summary>
        /// LPWStr marshals the string as a pointer to null-terminated UTF-16 text.
        /// </summary>
        [PreserveSig] int Help([MarshalAs(UnmanagedType.LPWStr)] string directory);
        [PreserveSig] int TranslateAccelerator(IntPtr message);
    }

    [ComImport]
    [Guid("B196B28B-BAB4-101A-B69C-00AA00341D07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ISidebarPropertyPages
    {
        /// <summary>
        /// The out PageIds struct is filled by the callee. Only its count and pointer are copied
        /// back.
        /// </summary>
        [PreserveSig] int GetPages(out PageIds pages);
    }

    /// <summary>
    /// An IDispatch-only interface has no vtable methods of its own beyond IDispatch. Sinks receive
    /// NavigationClick through Invoke with DispId 1.
    /// </summary>
    [Guid("C890A0DD-CE3D-44A1-B5DC-097710E75FB9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ISidebarEvents
    {
        /// <summary>
        /// BStr marshals the item key as a length-prefixed COM string.
        /// </summary>
        [DispId(1)] void NavigationClick([In, MarshalAs(UnmanagedType.BStr)] string itemKey);
    }

    [Guid("DFA46E41-C641-4785-B032-8B83ADAC5AC9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarSettings
    {
        /// <summary>
        /// Theme is a string here, while SidebarThemeChoice lists theme names as enum values.
        /// </summary>
        [DispId(1)] string Theme { get; set; }
        [DispId(2)] string MenuTableName { get; set; }
        [DispId(3)] void ShowSettings();
    }

    [Guid("E59DB090-C65E-41EB-A30E-F7405B8913F7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarText
    {
        [DispId(1)] string Header1 { get; set; }
        [DispId(2)] string Header2 { get; set; }
        [DispId(3)] string Footer { get; set; }
    }

    [Guid("481F1077-C44A-4300-852C-1D5083C37C24")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarColors
    {
        /// <summary>
        /// Every color property is a plain int, so the same numeric value crosses COM unchanged.
        /// </summary>
        [DispId(1)] int BackgroundColor { get; set; }
        [DispId(2)] int TextColor { get; set; }
        [DispId(3)] int MutedColor { get; set; }
        [DispId(4)] int AccentColor { get; set; }
        [DispId(5)] int HoverColor { get; set; }
        [DispId(6)] int SelectionColor { get; set; }
        [DispId(7)] int SelectedTextColor { get; set; }
        [DispId(8)] void ResetThemeColors();
    }

    [Guid("5A97DC39-5855-4958-A8D9-8F57B52ECA44")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ISidebarIconLibrary
    {
        /// <summary>
        /// This returns an int, the same numeric form that IconKey accepts and SetElementIcon
        /// takes.
        /// </summary>
        [DispId(1)] int ImportCustomIcon(string path);
        [DispId(2)] int IconNumber(string key);
        [DispId(3)] string IconKey(int number);
        [DispId(4)] string ExportCustomIcons();
        [DispId(5)] void ImportCustomIcons(string library);
        /// <summary>
        /// MarshalAs IDispatch passes the application object as an IDispatch pointer, so the callee
        /// can only use it through late binding.
        /// </summary>
        [DispId(6)] void LoadMenu([MarshalAs(UnmanagedType.IDispatch)] object application);
        [DispId(7)] void SetElementIcon([MarshalAs(UnmanagedType.IDispatch)] object application, string elementKey, int iconNumber);
    }

    /// <summary>
    /// Sequential layout keeps the fields in declared order to match a native struct. Elements is a
    /// raw pointer, and nothing here marshals the Count entries behind it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public struct PageIds
    {
        public uint Count;
        public IntPtr Elements;
    }

    /// <summary>
    /// Title, Description and HelpFile are raw pointers, not strings. Any text behind them is read
    /// or written by hand.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public struct PageInfo
    {
        public uint Size;
        public IntPtr Title;
        public int Width;
        public int Height;
        public IntPtr Description;
        public IntPtr HelpFile;
        public uint HelpContext;
    }

    /// <summary>
    /// Four ints in declared order give the rectangle's edges.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public struct PageRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Its single BStr parameter matches NavigationClick exactly, so an event of this delegate type
    /// has the same shape as the sink method.
    /// </summary>
    [ComVisible(false)]
    public delegate void NavigationClickEventHandler([In, MarshalAs(UnmanagedType.BStr)] string itemKey);

    /// <summary>
    /// This interface shares DispIds 1, -552 and 1001 to 1003 with IStandardSidebarAutomation.
    /// Late-bound calls to those members therefore use the same numbers on either.
    /// </summary>
    [Guid("cb204567-b9c9-4b61-8ff2-dd293b67939a")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IUniformAutomation
    {
        [DispId(1)] string ComponentVersion { get; }
        [DispId(-552)] void AboutBox();
        [DispId(1001)] string Style { get; set; }
        [DispId(1002)] string Theme { get; set; }
        [DispId(1003)] void ResetThemeColors();
    }

    [Guid("116E183D-80D1-49A4-82A4-BE4E81F6D87A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IStandardSidebarAutomation
    {
        [DispId(1)] string ComponentVersion { get; }
        [DispId(-552)] void AboutBox();
        [DispId(1001)] string Style { get; set; }
        [DispId(1002)] string Theme { get; set; }
        [DispId(1003)] void ResetThemeColors();
        /// <summary>
        /// DispIds 1101 to 1107 follow ISidebarIconLibrary's members 1 to 7 in the same order and
        /// with the same signatures.
        /// </summary>
        [DispId(1101)] int ImportCustomIcon(string path);
        [DispId(1102)] int IconNumber(string key);
        [DispId(1103)] string IconKey(int number);
        [DispId(1104)] string ExportCustomIcons();
        [DispId(1105)] void ImportCustomIcons(string library);
        [DispId(1106)] void LoadMenu([MarshalAs(UnmanagedType.IDispatch)] object application);
        [DispId(1107)] void SetElementIcon([MarshalAs(UnmanagedType.IDispatch)] object application, string elementKey, int iconNumber);
        /// <summary>
        /// DispIds 1108 to 1110 give MenuTableName, PanelTableName and ShowSettings new numbers.
        /// These members carry other DispIds in ISidebarSettings and ISidebarPanels.
        /// </summary>
        [DispId(1108)] string MenuTableName { get; set; }
        [DispId(1109)] string PanelTableName { get; set; }
        [DispId(1110)] void ShowSettings();
    }
}
