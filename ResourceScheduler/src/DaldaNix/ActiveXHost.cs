using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DaldaNix
{
    /// <summary>
    /// The framework's ActiveX plumbing, reached by reflection because its interfaces and state are
    /// internal: an OLE call forwarded to the framework's own implementation, the host's dirty bit,
    /// and the client site's save; and events raised to the host's sinks. Where the framework has none of it (Mono), the maps stay empty,
    /// forwarding returns the failure's HRESULT and no control counts as hosted.
    /// </summary>
    internal static class ActiveXHost
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The implementation map of the framework's internal interface with this name.</summary>
        internal static InterfaceMapping FrameworkMap(string name)
        {
            Type type = typeof(Control).GetInterfaces().SingleOrDefault(t => t.Name == name);
            return type == null ? default(InterfaceMapping) : typeof(Control).GetInterfaceMap(type);
        }

        /// <summary>
        /// A zero pointer becomes null, an IntPtr parameter keeps the raw pointer, interface and
        /// object parameters become managed wrappers, and anything else is read as a structure.
        /// </summary>
        static object ReadNative(IntPtr p, Type type) { if (p == IntPtr.Zero) return null; if (type == typeof(IntPtr)) return p; if (type.IsInterface || type == typeof(object)) return Marshal.GetObjectForIUnknown(p); return Marshal.PtrToStructure(p, type); }

        /// <summary>Strings and interfaces are written as new pointers that the native caller owns.</summary>
        static void WriteNative(IntPtr p, object value, Type type)
        {
            if (type == typeof(int)) Marshal.WriteInt32(p, (int)value);
            else if (type == typeof(string)) Marshal.WriteIntPtr(p, value == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni((string)value));
            else if (type.IsInterface || type == typeof(object)) Marshal.WriteIntPtr(p, value == null ? IntPtr.Zero : (type == typeof(object) ? Marshal.GetIUnknownForObject(value) : Marshal.GetComInterfaceForObject(value, type)));
            else Marshal.StructureToPtr(value, p, false);
        }

        /// <summary>
        /// Calls the framework's method of the same name on the control, reading native pointers
        /// into the managed parameter types and writing by-ref results back to the caller's
        /// pointers; GetExtent fills its size structure by value, and GetClientSite returns the
        /// site, so both are written back too. Exceptions become HRESULTs, because an exception
        /// must not cross the COM boundary.
        /// </summary>
        internal static int Forward(Control control, InterfaceMapping map, string name, params object[] native)
        {
            try
            {
                MethodInfo target = map.TargetMethods[Array.FindIndex(map.InterfaceMethods, m => m.Name == name)];
                ParameterInfo[] parameters = target.GetParameters(); object[] args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++) { Type t = parameters[i].ParameterType; args[i] = t.IsByRef ? null : native[i] is IntPtr && t != typeof(IntPtr) ? ReadNative((IntPtr)native[i], t) : native[i]; }
                object result = target.Invoke(control, args);
                for (int i = 0; i < args.Length; i++) { Type t = parameters[i].ParameterType; if (t.IsByRef) WriteNative((IntPtr)native[i], args[i], t.GetElementType()); else if (name == "GetExtent" && i == args.Length - 1 && native[i] is IntPtr) WriteNative((IntPtr)native[i], args[i], t); }
                if (name == "GetClientSite") { WriteNative((IntPtr)native[0], result, target.ReturnType); return 0; }
                return result is int ? (int)result : 0;
            }
            catch (Exception ex) { return Marshal.GetHRForException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex); }
        }

        /// <summary>
        /// Raises an event: each sink is called on its own, and E_UNEXPECTED from a COM sink (an
        /// unhandled host event) is swallowed so the next sink still runs.
        /// </summary>
        internal static void Notify(Delegate handlers, Action<Delegate> call)
        {
            if (handlers == null) return;
            foreach (Delegate handler in handlers.GetInvocationList())
                try { call(handler); }
                catch (COMException ex) when (ex.ErrorCode == -2147418113 && handler.Target != null && Marshal.IsComObject(handler.Target)) { }
        }

        /// <summary>The framework's ActiveX state of a hosted control, or null when it is not hosted as ActiveX.</summary>
        static object Instance(Control control)
        {
            return typeof(Control).GetProperty("IsActiveX", Flags)?.GetValue(control, null) is true ? typeof(Control).GetProperty("ActiveXInstance", Flags).GetValue(control, null) : null;
        }

        /// <summary>Sets the host's dirty bit so the container saves the settings, and optionally tells it the view changed.</summary>
        internal static void MarkDirty(Control control, bool viewChanged)
        {
            object host = Instance(control);
            if (host == null) return;
            Type type = host.GetType();
            FieldInfo state = type.GetField("activeXState", Flags);
            var bits = (BitVector32)state.GetValue(host);
            bits[(int)type.GetField("isDirty", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)] = true; state.SetValue(host, bits);
            if (viewChanged) type.GetMethod("ViewChanged", Flags).Invoke(host, null);
        }

        /// <summary>Asks the client site to save the control now; without a site nothing happens.</summary>
        internal static void SaveObject(Control control)
        {
            object host = Instance(control);
            if (host == null) return;
            FieldInfo siteField = host.GetType().GetField("clientSite", Flags);
            object site = siteField.GetValue(host);
            if (site != null) siteField.FieldType.GetMethod("SaveObject").Invoke(site, null);
        }
    }
}
