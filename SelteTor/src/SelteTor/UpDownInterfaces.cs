/*
 * Declares the COM contracts for an up-down control. A dual automation interface carries its
 * properties and methods, a choices interface exposes the theme enum, and a dispatch-only event
 * interface is what clients sink for notifications. An IUnknown-based declaration reuses the
 * IOleObject IID so hosts can query for it. The GUIDs, DispIds and member order are the binary
 * contract that bound clients depend on.
 */
using System;
using System.Runtime.InteropServices;

namespace SelteTor;

// Runtime controller interface for automation properties (exposed COM name: IUpDownAutomation)
[Guid("C72ECF58-E3D4-4E7C-A934-0F665C13A8F4")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
[ComVisible(true)]
public interface IUpDownAutomation
{
	/// <summary>
	/// DispId 0 is the COM default member, so late-bound clients that use the object without naming
	/// a member get Value.
	/// </summary>
	[DispId(0)]
	int Value { get; set; }

	[DispId(1)]
	int Min { get; set; }

	[DispId(2)]
	int Max { get; set; }

	[DispId(3)]
	int Increment { get; set; }

	[DispId(4)]
	bool Wrap { get; set; }

	[DispId(5)]
	bool Horizontal { get; set; }

	[DispId(6)]
	bool ShowValue { get; set; }

	[DispId(7)]
	string ThemeName { get; set; }

	[DispId(8)]
	bool Enabled { get; set; }

	[DispId(9)]
	bool ReadOnly { get; set; }

	[DispId(10)]
	void StepUp();

	[DispId(11)]
	void StepDown();

	[DispId(12)]
	void SetRange(int minimum, int maximum);

	[DispId(13)]
	string Version { get; }

	[DispId(14)]
	string SettingsData { get; set; }

	[DispId(15)]
	void ResizeToTwips(int widthTwips, int heightTwips);

	/// <summary>
	/// DispId -552 is the standard about-box dispatch ID, which hosts use to offer an About
	/// command.
	/// </summary>
	[DispId(-552)]
	void AboutBox();
}

// Interface for choice constants/enums (exposed COM name: IUpDownChoices)
[Guid("4f94dabf-9f6d-467a-99b3-d1d085438880")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
[ComVisible(true)]
public interface IUpDownChoices
{
	[DispId(1)]
	UpDownThemeChoice Theme { get; set; }
}


// ------------------------------------------------------------
// Event interface (connection point)
// ------------------------------------------------------------
[Guid("B0677F74-F867-44E5-B7AA-21BD47F4C367")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[ComVisible(true)]
public interface IUpDownEvents
{
	/// <summary>
	/// The interface is IDispatch-only, so sinks receive these events through Invoke keyed by the
	/// DispIds here; renumbering them breaks existing handlers.
	/// </summary>
	[DispId(1)]
	void Change();     // Value property changed

    [DispId(2)]
    void UpClick();

    [DispId(3)]
    void DownClick();
}


/// <summary>
/// This GUID is the standard IOleObject IID, so a QueryInterface for IOleObject resolves to this
/// declaration.
/// </summary>
[Guid("00000112-0000-0000-C000-000000000046")]
[ComVisible(true)]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IUpDownOleObject
{
    /// <summary>
    /// PreserveSig makes each method return its HRESULT as an int instead of throwing. Because the
    /// interface is IUnknown-based, declaration order fixes the vtable slots, so members must not
    /// be reordered.
    /// </summary>
    [PreserveSig]
    int SetClientSite(IntPtr site);

    [PreserveSig]
    int GetClientSite(IntPtr site);

    [PreserveSig]
    int SetHostNames([MarshalAs(UnmanagedType.LPWStr)] string app, [MarshalAs(UnmanagedType.LPWStr)] string obj);

    [PreserveSig]
    int Close(int option);

    [PreserveSig]
    int SetMoniker(int which, IntPtr moniker);

    [PreserveSig]
    int GetMoniker(int assign, int which, IntPtr moniker);

    [PreserveSig]
    int InitFromData(IntPtr data, int creation, int reserved);

    [PreserveSig]
    int GetClipboardData(int reserved, IntPtr data);

    [PreserveSig]
    int DoVerb(int verb, IntPtr message, IntPtr site, int index, IntPtr parent, IntPtr rect);

    [PreserveSig]
    int EnumVerbs(IntPtr verbs);

    [PreserveSig]
    int OleUpdate();

    [PreserveSig]
    int IsUpToDate();

    [PreserveSig]
    int GetUserClassID(IntPtr clsid);

    [PreserveSig]
    int GetUserType(int form, IntPtr type);

    [PreserveSig]
    int SetExtent(int aspect, IntPtr size);

    [PreserveSig]
    int GetExtent(int aspect, IntPtr size);

    [PreserveSig]
    int Advise(IntPtr sink, IntPtr connection);

    [PreserveSig]
    int Unadvise(int connection);

    [PreserveSig]
    int EnumAdvise(IntPtr enumerator);

    [PreserveSig]
    int GetMiscStatus(int aspect, IntPtr status);

    [PreserveSig]
    int SetColorScheme(IntPtr palette);
}
