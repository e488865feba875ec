/*
 * Backs up, writes and restores per-user COM class and type-library registrations under
 * HKEY_CURRENT_USER Software\Classes, using XML snapshots of registry keys. Main dispatches on the
 * first argument. The restore and distribution modes load a saved backup and either replay it or
 * check it, install-individual hands off to InstallIndividual, and any other mode copies existing
 * class registrations for a fixed set of assemblies into the user hive. Each install path follows
 * the same order: snapshot every key it may touch, save the backup file, write, and on failure
 * replay the snapshot. Snapshot and Write form a round trip, and a backup's "bits" attribute ties
 * it to the process architecture that made it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Linq;
using Microsoft.Win32;

internal static class RuntimeRegistration
{
    /// <summary>
    /// Type-library GUID whose version 1.0 keys are written directly with SetValue to point at the
    /// native metadata file, instead of going through RegisterTypeLibForUser.
    /// </summary>
    private const string NativeLibraryId = "{D765A70B-73C9-4B41-B5D6-6E37E63229A2}";
    /// <summary>
    /// Assembly base names; the default mode loads "&lt;name&gt;.dll" and "&lt;name&gt;.tlb" from
    /// the target directory for each one.
    /// </summary>
    private static readonly string[] Names = new[] { "EvteVex", "ResourceScheduler", "TorteVikKanban", "AccessSidebar" };
    /// <summary>
    /// Interface keys that are snapshotted before type libraries are registered and restored
    /// afterwards, so whatever registration writes under these IDs is undone.
    /// </summary>
    private static readonly string[] WindowsInterfaces = new[] { "{00000112-0000-0000-C000-000000000046}", "{B196B28B-BAB4-101A-B69C-00AA00341D07}", "{B196B28D-BAB4-101A-B69C-00AA00341D07}" };

    /// <summary>
    /// PreserveSig = false turns a failing HRESULT into an exception, so callers check no status
    /// code.
    /// </summary>
    [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void LoadTypeLibEx(string path, int kind, out ITypeLib library);

    /// <summary>
    /// Takes a raw IUnknown pointer; callers get it from Marshal.GetIUnknownForObject and release
    /// it in a finally block.
    /// </summary>
    [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void RegisterTypeLibForUser(IntPtr library, string path, string help);

    /// <summary>
    /// Builds a "key" element with the path relative to root and an "exists" flag; a missing key
    /// yields an element with no children. Values and subkeys are sorted ordinally so that two
    /// snapshots of equal registry content compare equal with XNode.DeepEquals, which
    /// VerifyDistribution relies on.
    /// </summary>
    private static XElement Snapshot(RegistryKey root, string path)
    {
        using (RegistryKey key = root.OpenSubKey(path))
        {
            var snapshot = new XElement("key", new XAttribute("path", path), new XAttribute("exists", key != null));
            if (key == null) { return snapshot; }
            foreach (string name in key.GetValueNames().OrderBy(name => name, StringComparer.Ordinal))
            {
                // DoNotExpandEnvironmentNames keeps expandable strings as stored, so Write puts
                // back the %VAR% text rather than an expanded path.
                object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                // The kind is stored as its enum name and parsed back by Write with Enum.Parse.
                var item = new XElement("value", new XAttribute("name", name), new XAttribute("kind", key.GetValueKind(name)));
                // Raw bytes are stored as Base64 text; Write decodes Base64 for the Binary, None
                // and Unknown kinds.
                if (value is byte[]) { item.Value = Convert.ToBase64String((byte[])value); }
                else if (value is string[])
                {
                    // Each multi-string entry gets its own child element, and Write rebuilds the
                    // array from these in order.
                    foreach (string part in (string[])value) { item.Add(new XElement("item", part)); }
                }
                else { item.Value = Convert.ToString(value, CultureInfo.InvariantCulture); }
                snapshot.Add(item);
            }
            // Child elements carry the full path from root, e.g. "CLSID\{id}" with child
            // "InprocServer32" gives "CLSID\{id}\InprocServer32", so Write and Restore can use any
            // element's path against the same root.
            foreach (string child in key.GetSubKeyNames().OrderBy(name => name, StringComparer.Ordinal))
            {
                snapshot.Add(Snapshot(root, path + "\\" + child));
            }
            return snapshot;
        }
    }

    /// <summary>
    /// Recreates a snapshotted key with its values and subkeys, but deletes nothing, so values in
    /// the registry that are absent from the snapshot remain; Restore deletes the tree first when
    /// an exact replay is needed.
    /// </summary>
    private static void Write(RegistryKey root, XElement snapshot)
    {
        // A key that did not exist at snapshot time has no children, so skipping it skips its
        // whole subtree.
        if (!(bool)snapshot.Attribute("exists")) { return; }
        using (RegistryKey key = root.CreateSubKey((string)snapshot.Attribute("path")))
        {
            foreach (XElement item in snapshot.Elements("value"))
            {
                // Converts the value text back by kind; String and ExpandString use the text as it
                // stands.
                var kind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), (string)item.Attribute("kind"));
                object value = item.Value;
                if (kind == RegistryValueKind.Binary || kind == RegistryValueKind.None || kind == RegistryValueKind.Unknown) { value = Convert.FromBase64String(item.Value); }
                else if (kind == RegistryValueKind.DWord) { value = int.Parse(item.Value); }
                else if (kind == RegistryValueKind.QWord) { value = long.Parse(item.Value); }
                else if (kind == RegistryValueKind.MultiString) { value = item.Elements("item").Select(entry => entry.Value).ToArray(); }
                // Passing the kind explicitly keeps ExpandString, DWord and the other kinds as
                // they were recorded.
                key.SetValue((string)item.Attribute("name"), value, kind);
            }
        }
        // Children are written after the parent key handle is closed; each child creates its own
        // full path from root.
        foreach (XElement child in snapshot.Elements("key")) { Write(root, child); }
    }

    /// <summary>
    /// For each top-level key element, deletes the whole live tree and rewrites the snapshot, so a
    /// key that was absent at snapshot time ends up removed. Nested elements of other names, such
    /// as windowsViews, are ignored here.
    /// </summary>
    private static void Restore(RegistryKey root, XElement backup)
    {
        foreach (XElement key in backup.Elements("key"))
        {
            // Passing false means a key that is already missing does not throw.
            root.DeleteSubKeyTree((string)key.Attribute("path"), false);
            Write(root, key);
        }
    }

    /// <summary>
    /// Snapshots the WindowsInterfaces keys in both the 64-bit and 32-bit views of the user classes
    /// hive, tagging each view element with its bitness for RestoreWindowsViews.
    /// </summary>
    private static XElement SnapshotWindowsViews()
    {
        var views = new XElement("windowsViews");
        foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        using (RegistryKey users = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view))
        using (RegistryKey classes = users.CreateSubKey(@"Software\Classes"))
        {
            views.Add(new XElement("view",
                new XAttribute("bits", view == RegistryView.Registry64 ? 64 : 32),
                WindowsInterfaces.Select(id => Snapshot(classes, @"Interface\" + id))));
        }
        return views;
    }

    /// <summary>
    /// Accepts null because backups written by the default mode of Main have no windowsViews
    /// element, yet the restore mode calls this for every backup.
    /// </summary>
    private static void RestoreWindowsViews(XElement views)
    {
        if (views == null) { return; }
        // The "bits" attribute selects which registry view to reopen, so each view is restored
        // into the view it was taken from.
        foreach (XElement view in views.Elements("view"))
        using (RegistryKey users = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser,
            (int)view.Attribute("bits") == 64 ? RegistryView.Registry64 : RegistryView.Registry32))
        using (RegistryKey classes = users.CreateSubKey(@"Software\Classes"))
        {
            Restore(classes, view);
        }
    }

    /// <summary>
    /// Writes a string value, creating any missing keys along the path; an empty name sets the
    /// key's default value.
    /// </summary>
    private static void SetValue(RegistryKey classes, string path, string name, string value)
    {
        using (RegistryKey key = classes.CreateSubKey(path)) { key.SetValue(name, value); }
    }

    /// <summary>
    /// Same structure as SnapshotWindowsViews but over the given paths; it is only used when a plan
    /// sets requireClean.
    /// </summary>
    private static XElement SnapshotDistributionViews(IEnumerable<string> paths)
    {
        var views = new XElement("distributionViews");
        foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        using (RegistryKey users = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view))
        using (RegistryKey classes = users.CreateSubKey(@"Software\Classes"))
        {
            views.Add(new XElement("view", new XAttribute("bits", view == RegistryView.Registry64 ? 64 : 32),
                paths.Select(path => Snapshot(classes, path))));
        }
        return views;
    }

    /// <summary>
    /// Replays both registry views of a distribution snapshot; callers pass the element saved in
    /// the backup.
    /// </summary>
    private static void RestoreDistributionViews(XElement views)
    {
        foreach (XElement view in views.Elements("view"))
        using (RegistryKey users = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser,
            (int)view.Attribute("bits") == 64 ? RegistryView.Registry64 : RegistryView.Registry32))
        using (RegistryKey classes = users.CreateSubKey(@"Software\Classes"))
        {
            Restore(classes, view);
        }
    }

    /// <summary>
    /// Display name written as the default value of a main control's CLSID key, and also what
    /// VerifyDistribution expects to find there.
    /// </summary>
    private static string ControlDisplayName(XElement control)
    {
        return "DaldaNix." + (string)control.Attribute("name");
    }

    /// <summary>
    /// Returns a copy of an installed key snapshot with its default value replaced by the expected
    /// display name. If the key has no default value, or its path is not a main-control CLSID path,
    /// the original element is returned unchanged. Copying keeps the installed snapshot intact for
    /// later comparisons.
    /// </summary>
    private static XElement WithControlDisplayName(XElement key, IDictionary<string, string> names)
    {
        XElement defaultValue = key.Elements("value").SingleOrDefault(value => (string)value.Attribute("name") == "");
        string expected;
        if (defaultValue == null || !names.TryGetValue((string)key.Attribute("path"), out expected)) { return key; }
        var modified = new XElement(key);
        modified.Elements("value").Single(value => (string)value.Attribute("name") == "").Value = expected;
        return modified;
    }

    /// <summary>
    /// Compares three states of each key: the pre-install backup, the snapshot taken right after
    /// install, and the live registry. A key must still match its installed state, or that state
    /// with the display name applied, or the method throws. Phase false only checks every key in
    /// every view; phase true makes changes. Nothing is modified unless every key passes, and
    /// check-distribution runs only the checking phase.
    /// </summary>
    private static void VerifyDistribution(XElement backup, string backupPath, string operation)
    {
        XElement backupViews = backup.Element("distributionViews");
        XElement installedViews = backup.Element("installedDistributionViews");
        // installedDistributionViews is added only after a requireClean install has fully
        // finished, so any other backup is refused.
        if (backupViews == null || installedViews == null) { throw new InvalidDataException("A completed distribution registration backup is required."); }
        bool remove = operation == "remove-distribution", adjustNames = operation == "name-distribution-controls";
        string architecture = IntPtr.Size == 8 ? "x64" : "x86";
        // The plan is found next to the backup and chosen by process bitness, e.g. backup
        // C:\a\b.xml in a 64-bit process gives C:\a\plan-x64.xml.
        string planPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(backupPath)), "plan-" + architecture + ".xml");
        XElement plan = XElement.Load(planPath);
        // Keys use the braced GUID form, matching the CLSID paths InstallIndividual builds with
        // ToString("B"); a duplicate clsid in the plan makes ToDictionary throw.
        Dictionary<string, string> names = plan.Elements("control").ToDictionary(control =>
            @"CLSID\" + new Guid((string)control.Attribute("clsid")).ToString("B"), ControlDisplayName, StringComparer.OrdinalIgnoreCase);
        foreach (bool phase in remove || adjustNames ? new[] { false, true } : new[] { false })
        {
            foreach (XElement view in backupViews.Elements("view"))
            {
                int bits = (int)view.Attribute("bits");
                // Single throws if the installed snapshot lacks exactly one view with this
                // bitness.
                XElement installedView = installedViews.Elements("view").Single(item => (int)item.Attribute("bits") == bits);
                using (RegistryKey users = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, bits == 64 ? RegistryView.Registry64 : RegistryView.Registry32))
                using (RegistryKey classes = users.CreateSubKey(@"Software\Classes"))
                foreach (XElement key in view.Elements("key"))
                {
                    string path = (string)key.Attribute("path");
                    // Each backed-up path must appear exactly once in the installed view, since
                    // both were taken over the same path set.
                    XElement installedKey = installedView.Elements("key").Single(item => (string)item.Attribute("path") == path);
                    // A key that the install left unchanged needs neither checking nor restoring.
                    if (XNode.DeepEquals(key, installedKey)) { continue; }
                    XElement current = Snapshot(classes, path);
                    // For removal, a key already back in its pre-install state counts as done.
                    if (remove && XNode.DeepEquals(key, current)) { continue; }
                    XElement expectedName = WithControlDisplayName(installedKey, names);
                    // The live key may be in either the installed state or the renamed state,
                    // because name-distribution-controls may already have run.
                    if (!XNode.DeepEquals(installedKey, current) && !XNode.DeepEquals(expectedName, current))
                    {
                        throw new InvalidOperationException("Registration has changed since installation: " + path);
                    }
                    if (phase && remove)
                    {
                        // The tree is deleted before rewriting so that values added by the install
                        // do not survive; re-snapshotting then proves the result equals the
                        // backup.
                        classes.DeleteSubKeyTree(path, false);
                        Write(classes, key);
                        if (!XNode.DeepEquals(key, Snapshot(classes, path))) { throw new InvalidOperationException("Could not verify restored registration: " + path); }
                    }
                    // For paths outside names, expectedName equals installedKey, and a key that
                    // passed the check then equals it, so names[path] is only reached for
                    // main-control CLSID keys.
                    if (phase && adjustNames && !XNode.DeepEquals(current, expectedName))
                    {
                        SetValue(classes, path, "", names[path]);
                        if (!XNode.DeepEquals(expectedName, Snapshot(classes, path))) { throw new InvalidOperationException("Could not verify display name: " + path); }
                    }
                }
            }
        }
        Console.WriteLine(remove ? "PASS distribution registration restored in both Windows registry views." :
            adjustNames ? "PASS ActiveX control display names updated." : "PASS distribution registration matches the installed snapshot.");
    }

    /// <summary>
    /// COM type-library calls run on a single-threaded apartment thread. Main returns 0 on success
    /// and 1 after printing any exception, including one caused by missing arguments.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            // The view matches the process bitness, so keys land where COM in this process looks
            // them up.
            RegistryView userView = IntPtr.Size == 8 ? RegistryView.Registry64 : RegistryView.Registry32;
            using (RegistryKey users = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, userView))
            using (RegistryKey classes = users.CreateSubKey(@"Software\Classes"))
            using (RegistryKey lookupClasses = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, userView))
            {
                if (args[0] == "restore" || args[0] == "remove-distribution" || args[0] == "check-distribution" || args[0] == "name-distribution-controls")
                {
                    XElement backup = XElement.Load(args[1]);
                    // A backup from the other bitness would address the wrong registry view.
                    if ((int)backup.Attribute("bits") != IntPtr.Size * 8) { throw new InvalidOperationException("Registry architecture mismatch."); }
                    // Every mode except restore expects a backup written by InstallIndividual with
                    // requireClean.
                    if (args[0] != "restore") { VerifyDistribution(backup, args[1], args[0]); return 0; }
                    // Replays the process-view keys, then both views of the WindowsInterfaces keys
                    // if the backup recorded them.
                    Restore(classes, backup);
                    RestoreWindowsViews(backup.Element("windowsViews"));
                    Console.WriteLine("PASS registration restored: " + args[1]);
                    return 0;
                }
                if (args[0] == "install-individual")
                {
                    InstallIndividual(classes, Path.GetFullPath(args[1]), Path.GetFullPath(args[2]), Path.GetFullPath(args[3]));
                    return 0;
                }
                string directory = Path.GetFullPath(args[1]), backupPath = Path.GetFullPath(args[2]);
                // An existing backup is never overwritten, so the earliest pre-install state is
                // kept.
                if (File.Exists(backupPath)) { throw new IOException("Registration backup already exists: " + backupPath); }
                var snapshots = new List<XElement>();
                // Paths from several sources are merged without duplicates, ignoring case as the
                // registry does.
                var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                string nativeMetadataPath = Path.Combine(directory, "DaldaNixNativeOle.tlb");
                bool nativeMetadataInstalled = File.Exists(nativeMetadataPath);
                var nativeMetadataRestore = new XElement("registration");
                // When the native metadata file is present, its TypeLib key and the
                // WindowsInterfaces keys join the backup. The interface keys are also kept apart
                // so they can be put back after type libraries are registered.
                if (nativeMetadataInstalled)
                {
                    paths.Add(@"TypeLib\" + NativeLibraryId);
                    foreach (string windowsInterface in WindowsInterfaces)
                    {
                        string windowsPath = @"Interface\" + windowsInterface;
                        paths.Add(windowsPath);
                        nativeMetadataRestore.Add(Snapshot(classes, windowsPath));
                    }
                }
                foreach (string name in Names)
                {
                    string assemblyPath = Path.Combine(directory, name + ".dll");
                    var assembly = System.Reflection.Assembly.LoadFrom(assemblyPath);
                    // Only exported classes already registered in the merged view with a matching
                    // Class value are copied; a different Assembly value for such a class is an
                    // error.
                    foreach (Type type in assembly.GetExportedTypes().Where(type => type.IsClass))
                    {
                        string path = @"CLSID\" + type.GUID.ToString("B");
                        using (RegistryKey lookup = lookupClasses.OpenSubKey(path + @"\InprocServer32"))
                        {
                            if (lookup == null || (string)lookup.GetValue("Class") != type.FullName) { continue; }
                            if ((string)lookup.GetValue("Assembly") != assembly.FullName) { throw new InvalidOperationException("Assembly identity mismatch: " + type.FullName); }
                            paths.Add(path);
                            XElement snapshot = Snapshot(lookupClasses, path);
                            foreach (XElement value in snapshot.Descendants("value").Where(value => (string)value.Attribute("name") == "CodeBase"))
                            {
                                value.Value = new Uri(assemblyPath).AbsoluteUri;
                            }
                            snapshots.Add(snapshot);
                            Console.WriteLine("REGISTER " + type.FullName + " -> " + assemblyPath);
                        }
                    }
                }
                // One type library per assembly name plus one shared library.
                string[] typeLibraryPaths = Names.Select(name => Path.Combine(directory, name + ".tlb"))
                    .Concat(new[] { Path.Combine(directory, "DaldaNix.tlb") })
                    .ToArray();
                foreach (string typeLibraryPath in typeLibraryPaths)
                {
                    ITypeLib library;
                    // Each library is loaded once before any write, only to collect its LIBID and
                    // interface IDs for the backup.
                    LoadTypeLibEx(typeLibraryPath, 2, out library);
                    try
                    {
                        IntPtr attributesPointer;
                        // GetLibAttr allocates the attribute block, which must be freed with
                        // ReleaseTLibAttr.
                        library.GetLibAttr(out attributesPointer);
                        try
                        {
                            var attributes = (System.Runtime.InteropServices.ComTypes.TYPELIBATTR)Marshal.PtrToStructure(attributesPointer, typeof(System.Runtime.InteropServices.ComTypes.TYPELIBATTR));
                            paths.Add(@"TypeLib\" + attributes.guid.ToString("B"));
                        }
                        finally { library.ReleaseTLibAttr(attributesPointer); }
                        // Only dispatch and interface entries add Interface paths; coclasses and
                        // other kinds add nothing.
                        for (int index = 0; index < library.GetTypeInfoCount(); index++)
                        {
                            ITypeInfo type;
                            library.GetTypeInfo(index, out type);
                            type.GetTypeAttr(out attributesPointer);
                            try
                            {
                                var attributes = (System.Runtime.InteropServices.ComTypes.TYPEATTR)Marshal.PtrToStructure(attributesPointer, typeof(System.Runtime.InteropServices.ComTypes.TYPEATTR));
                                if (attributes.typekind == System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_DISPATCH || attributes.typekind == System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_INTERFACE)
                                {
                                    paths.Add(@"Interface\" + attributes.guid.ToString("B"));
                                }
                            }
                            finally { type.ReleaseTypeAttr(attributesPointer); Marshal.ReleaseComObject(type); }
                        }
                    }
                    finally { Marshal.ReleaseComObject(library); }
                }
                // The backup holds the user-hive state of every collected path, sorted ordinally,
                // and is saved before the first write.
                var registrationBackup = new XElement("registration",
                    new XAttribute("bits", IntPtr.Size * 8),
                    paths.OrderBy(path => path, StringComparer.Ordinal).Select(path => Snapshot(classes, path)));
                registrationBackup.Save(backupPath);
                try
                {
                    if (nativeMetadataInstalled)
                    {
                        SetValue(classes, @"TypeLib\" + NativeLibraryId + @"\1.0", "", "DaldaNix private native OLE metadata");
                        SetValue(classes, @"TypeLib\" + NativeLibraryId + @"\1.0\0\" + (IntPtr.Size == 8 ? "win64" : "win32"), "", nativeMetadataPath);
                    }
                    // Copied registrations are written over existing keys without deleting them
                    // first.
                    foreach (XElement snapshot in snapshots) { Write(classes, snapshot); }
                    foreach (string typeLibraryPath in typeLibraryPaths)
                    {
                        ITypeLib library;
                        LoadTypeLibEx(typeLibraryPath, 2, out library);
                        IntPtr unknown = Marshal.GetIUnknownForObject(library);
                        try { RegisterTypeLibForUser(unknown, typeLibraryPath, null); }
                        finally { Marshal.Release(unknown); Marshal.ReleaseComObject(library); }
                    }
                    // After type libraries are registered, the WindowsInterfaces keys return to
                    // their pre-registration state.
                    if (nativeMetadataInstalled) { Restore(classes, nativeMetadataRestore); }
                }
                catch
                {
                    // Any failure while writing replays the whole backup, then rethrows to Main,
                    // which reports it and returns 1.
                    Restore(classes, registrationBackup);
                    throw;
                }
                Console.WriteLine("PASS registration: " + snapshots.Count + " existing classes, " + typeLibraryPaths.Length + " type libraries, " + (IntPtr.Size * 8) + " bit.");
            }
            return 0;
        }
        catch (Exception error)
        {
            Console.Error.WriteLine(error);
            return 1;
        }
    }

    /// <summary>
    /// Registers the controls listed in a plan file. It queues class and type-library
    /// registrations, gathers every key they touch, optionally refuses to run over existing
    /// registrations, saves a backup, then writes. WindowsInterfaces keys are restored afterwards,
    /// and for requireClean plans a post-install snapshot is appended for VerifyDistribution.
    /// </summary>
    private static void InstallIndividual(RegistryKey classes, string directory, string backupPath, string planPath)
    {
        if (File.Exists(backupPath)) { throw new IOException("Registration backup already exists."); }
        XElement plan = XElement.Load(planPath);
        // A plan without requireClean is treated as false.
        bool requireClean = (bool?)plan.Attribute("requireClean") ?? false;
        if ((int)plan.Attribute("bits") != IntPtr.Size * 8) { throw new InvalidOperationException("Registration architecture mismatch."); }
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Holds type, assembly, ProgID, LIBID, and the display name for the plan's main control or
        // null for every other type.
        var classRegistrations = new List<Tuple<Type, System.Reflection.Assembly, string, string, string>>();
        var typeLibraryPaths = new List<string>();
        foreach (XElement control in plan.Elements("control"))
        {
            string path = Path.Combine(directory, (string)control.Attribute("assembly") + ".dll");
            var assembly = System.Reflection.Assembly.LoadFrom(path);
            Guid clsid = new Guid((string)control.Attribute("clsid"));
            string libraryId = new Guid((string)control.Attribute("libid")).ToString("B");
            // The plan's clsid must belong to an exported type of the named assembly.
            if (!assembly.GetExportedTypes().Any(value => value.GUID == clsid)) { throw new InvalidDataException("Main control CLSID missing from assembly."); }
            foreach (Type type in new RegistrationServices().GetRegistrableTypesInAssembly(assembly))
            {
                // Each registrable type's ProgID becomes a top-level key path of its own,
                // alongside its CLSID path.
                string progId = Marshal.GenerateProgIdForType(type);
                classRegistrations.Add(Tuple.Create(type, assembly, progId, libraryId,
                    type.GUID == clsid ? ControlDisplayName(control) : null));
                paths.Add(@"CLSID\" + type.GUID.ToString("B"));
                paths.Add(progId);
            }
            // Each control adds its assembly's type library and a per-control library named after
            // the display name.
            typeLibraryPaths.Add(Path.Combine(directory, (string)control.Attribute("assembly") + ".tlb"));
            typeLibraryPaths.Add(Path.Combine(directory, "DaldaNix." + (string)control.Attribute("name") + ".tlb"));
        }
        // Legacy library paths are used as given, not combined with the directory.
        foreach (XElement legacy in plan.Elements("legacy")) { typeLibraryPaths.Add((string)legacy.Attribute("path")); }
        // Distinct avoids loading the same library twice when controls share an assembly.
        foreach (string typeLibraryPath in typeLibraryPaths.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            ITypeLib library;
            LoadTypeLibEx(typeLibraryPath, 2, out library);
            try
            {
                IntPtr attributesPointer;
                library.GetLibAttr(out attributesPointer);
                try
                {
                    var attributes = (System.Runtime.InteropServices.ComTypes.TYPELIBATTR)Marshal.PtrToStructure(attributesPointer, typeof(System.Runtime.InteropServices.ComTypes.TYPELIBATTR));
                    // A library built for the other bitness is refused before anything is written.
                    if (attributes.syskind != (IntPtr.Size == 8 ? System.Runtime.InteropServices.ComTypes.SYSKIND.SYS_WIN64 : System.Runtime.InteropServices.ComTypes.SYSKIND.SYS_WIN32)) { throw new InvalidDataException("Wrong type-library architecture: " + typeLibraryPath); }
                    paths.Add(@"TypeLib\" + attributes.guid.ToString("B"));
                }
                finally { library.ReleaseTLibAttr(attributesPointer); }
                for (int index = 0; index < library.GetTypeInfoCount(); index++)
                {
                    ITypeInfo type;
                    library.GetTypeInfo(index, out type);
                    IntPtr typeAttributesPointer;
                    type.GetTypeAttr(out typeAttributesPointer);
                    try
                    {
                        var attributes = (System.Runtime.InteropServices.ComTypes.TYPEATTR)Marshal.PtrToStructure(typeAttributesPointer, typeof(System.Runtime.InteropServices.ComTypes.TYPEATTR));
                        if (attributes.typekind == System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_DISPATCH || attributes.typekind == System.Runtime.InteropServices.ComTypes.TYPEKIND.TKIND_INTERFACE)
                        { paths.Add(@"Interface\" + attributes.guid.ToString("B")); }
                    }
                    finally { type.ReleaseTypeAttr(typeAttributesPointer); Marshal.ReleaseComObject(type); }
                }
            }
            finally { Marshal.ReleaseComObject(library); }
        }
        // The native TypeLib key is always backed up, because it is always written below.
        paths.Add(@"TypeLib\" + NativeLibraryId);
        // Interface paths are left out of the clean check, so existing interface keys do not block
        // installation.
        if (requireClean)
        {
            // Check both registry views, so an existing 32-bit COM ProgID
            // cannot be shadowed by the 64-bit entries written on an x64 host.
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view))
            foreach (string path in paths.Where(path => !path.StartsWith(@"Interface\", StringComparison.OrdinalIgnoreCase)))
            using (RegistryKey existing = hive.OpenSubKey(path))
            { if (existing != null) { throw new InvalidOperationException("Existing DaldaNix registration in " + view + ": " + path); } }
        }
        // Added after the clean check, so these keys never block a clean install, but they are
        // still backed up.
        foreach (string id in WindowsInterfaces) { paths.Add(@"Interface\" + id); }
        XElement windowsRegistrations = SnapshotWindowsViews();
        // Top-level key elements cover only the process view, which is what Restore replays; the
        // view snapshots are nested elements that Restore ignores.
        var backup = new XElement("registry", new XAttribute("bits", IntPtr.Size * 8), paths.Select(path => Snapshot(classes, path)));
        backup.Add(new XElement(windowsRegistrations));
        // A clean install also records every path in both views, used both for rollback and by
        // VerifyDistribution.
        if (requireClean) { backup.Add(SnapshotDistributionViews(paths)); }
        backup.Save(backupPath);
        try
        {
            string architecture = IntPtr.Size == 8 ? "win64" : "win32";
            string nativeMetadataPath = Path.Combine(directory, "DaldaNixNativeOle.tlb");
            // Unlike the default mode, this mode requires the native metadata file.
            if (!File.Exists(nativeMetadataPath)) { throw new FileNotFoundException("Native metadata missing", nativeMetadataPath); }
            SetValue(classes, @"TypeLib\" + NativeLibraryId + @"\1.0", "", "DaldaNix private native OLE metadata");
            SetValue(classes, @"TypeLib\" + NativeLibraryId + @"\1.0\0\" + architecture, "", nativeMetadataPath);
            SetValue(classes, @"TypeLib\" + NativeLibraryId + @"\1.0\FLAGS", "", "5");
            foreach (string typeLibraryPath in typeLibraryPaths.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                ITypeLib library;
                LoadTypeLibEx(typeLibraryPath, 2, out library);
                IntPtr unknown = Marshal.GetIUnknownForObject(library);
                try { RegisterTypeLibForUser(unknown, typeLibraryPath, null); } finally { Marshal.Release(unknown); Marshal.ReleaseComObject(library); }
            }
            foreach (var registration in classRegistrations)
            {
                Type type = registration.Item1;
                System.Reflection.Assembly assembly = registration.Item2;
                string progId = registration.Item3;
                string libraryId = registration.Item4;
                string clsidPath = @"CLSID\" + type.GUID.ToString("B");
                // Main controls get the display name only for clean installs; every other case
                // uses the type's full name.
                SetValue(classes, clsidPath, "", requireClean && registration.Item5 != null ? registration.Item5 : type.FullName);
                SetValue(classes, clsidPath + @"\ProgID", "", progId);
                SetValue(classes, progId, "", type.FullName);
                SetValue(classes, progId + @"\CLSID", "", type.GUID.ToString("B"));
                SetValue(classes, clsidPath + @"\TypeLib", "", libraryId);
                SetValue(classes, clsidPath + @"\Version", "", "1.0");
                // Control, MiscStatus and category keys are written only for each plan's main
                // control.
                if (registration.Item5 != null)
                {
                    SetValue(classes, clsidPath + @"\Control", "", "");
                    SetValue(classes, clsidPath + @"\MiscStatus", "", "131457");
                    foreach (string category in new[] { "{40FC6ED4-2438-11CF-A3DB-080036F12502}", "{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}" })
                    { SetValue(classes, clsidPath + @"\Implemented Categories\" + category, "", ""); }
                }
                string inprocPath = clsidPath + @"\InprocServer32";
                // The runtime loader is the in-process server; the Class, Assembly, RuntimeVersion
                // and CodeBase values tell it which managed type to load.
                SetValue(classes, inprocPath, "", "mscoree.dll");
                SetValue(classes, inprocPath, "ThreadingModel", "Both");
                // The same values are written under a subkey named for the assembly version, e.g.
                // InprocServer32\1.2.0.0.
                foreach (string path in new[] { inprocPath, inprocPath + @"\" + assembly.GetName().Version })
                {
                    SetValue(classes, path, "Class", type.FullName);
                    SetValue(classes, path, "Assembly", assembly.FullName);
                    SetValue(classes, path, "RuntimeVersion", assembly.ImageRuntimeVersion);
                    SetValue(classes, path, "CodeBase", new Uri(assembly.Location).AbsoluteUri);
                }
            }
        }
        catch
        {
            // A failed clean install restores both views of every path and deletes the backup
            // file. Otherwise the process view is restored from the backup, and the interface keys
            // are restored in both views even if that first restore throws.
            if (requireClean)
            {
                RestoreDistributionViews(backup.Element("distributionViews"));
                File.Delete(backupPath);
            }
            else
            {
                try { Restore(classes, backup); }
                finally { RestoreWindowsViews(windowsRegistrations); }
            }
            throw;
        }
        try
        {
            // Registration is done at this point, so the interface keys are put back in both
            // views.
            RestoreWindowsViews(windowsRegistrations);
            if (requireClean)
            {
                // Renamed so VerifyDistribution can tell the installed state from the pre-install
                // state held in distributionViews.
                XElement installedDistribution = SnapshotDistributionViews(paths);
                installedDistribution.Name = "installedDistributionViews";
                backup.Add(installedDistribution);
                // The completed backup is written to a side file, then File.Replace swaps it in,
                // so the backup path holds either the first or the completed version.
                string temporaryBackup = backupPath + ".completed";
                backup.Save(temporaryBackup);
                File.Replace(temporaryBackup, backupPath, null);
            }
        }
        catch
        {
            // If finishing a clean install fails, its registrations are rolled back and the backup
            // deleted; a non-clean install keeps its registrations and backup.
            if (requireClean)
            {
                RestoreDistributionViews(backup.Element("distributionViews"));
                File.Delete(backupPath);
            }
            throw;
        }
        Console.WriteLine("PASS independent control registrations; Windows interface mappings preserved");
    }
}
