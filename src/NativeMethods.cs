/*
 * Ghostscript's C API (iapi.h) as GhostScript64 calls it, from the Windows 64-bit library
 * gsdll64.dll; under Mono, App.config maps that name to Debian's libgs.so.10.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace dralaNor
{
    /// <summary>
    /// How the interpreter reads the argument strings handed to gsapi_init_with_args.
    /// </summary>
    internal enum GSEncodings
    {
        GS_ARG_ENCODING_LOCAL = 0,
        GS_ARG_ENCODING_UTF8 = 1,
        GS_ARG_ENCODING_UTF16LE = 2
    }

    internal static class NativeMethods
    {
        private const string GhostscriptDll = "gsdll64.dll";

        [DllImport(GhostscriptDll, EntryPoint = "gsapi_new_instance")]
        public static extern int CreateAPIInstance(out IntPtr pinstance, IntPtr caller_handle);

        [DllImport(GhostscriptDll, EntryPoint = "gsapi_set_arg_encoding")]
        public static extern int SetEncoding(IntPtr instance, int encoding);

        [DllImport(GhostscriptDll, EntryPoint = "gsapi_init_with_args")]
        public static extern int InitAPI(IntPtr instance, int argc, IntPtr[] argv);

        [DllImport(GhostscriptDll, EntryPoint = "gsapi_exit")]
        public static extern int ExitAPI(IntPtr instance);

        [DllImport(GhostscriptDll, EntryPoint = "gsapi_delete_instance")]
        public static extern void DeleteAPIInstance(IntPtr instance);

        /// <summary>
        /// Copies the text as NUL-terminated UTF-8 into native memory; the caller frees it with
        /// Marshal.FreeHGlobal.
        /// </summary>
        public static IntPtr NativeUtf8FromString(string managedString)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(managedString);
            IntPtr buffer = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            Marshal.WriteByte(buffer, bytes.Length, 0);
            return buffer;
        }
    }
}
