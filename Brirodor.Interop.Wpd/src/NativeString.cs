using System;
using System.Runtime.InteropServices;

namespace Brirodor.Interop.Wpd {

    internal static class NativeString {

        /// <summary>
        /// Copies a CoTaskMem string handed out by the native API and frees it; null stays null.
        /// </summary>
        internal static unsafe string Take(char *value)
        {
            if (value == null) {
                return null;
            }

            string copy = new string(value);
            Marshal.FreeCoTaskMem(new IntPtr(value));
            return copy;
        }
    }
}
