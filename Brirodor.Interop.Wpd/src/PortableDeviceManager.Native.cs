/*
 * Wraps the native device manager, created in the constructor and released by ReleaseManager;
 * after release, each call fails in CheckDisposed. GetDevices turns the IDs found at the last
 * refresh into PortableDevice objects, and each of them takes over its ID string. The three
 * property getters copy the native string and free it through NativeString.Take.
 */
using System;
using System.Runtime.InteropServices;

namespace Brirodor.Interop.Wpd {

    public partial class PortableDeviceManager {

        /// <summary>
        /// Creates the native device manager.
        /// </summary>
        public unsafe PortableDeviceManager()
        {
            IPortableDeviceManager *created;
            Marshal.ThrowExceptionForHR(IPortableDeviceManager.Create(&created));
            manager = created;
        }

        /// <summary>
        /// Updates the list of connected devices that GetDevices returns.
        /// </summary>
        public unsafe void RefreshDeviceList()
        {
            CheckDisposed();
            Marshal.ThrowExceptionForHR(manager->RefreshDeviceList());
        }

        /// <summary>
        /// The devices connected at the last refresh. Each device owns its ID string.
        /// </summary>
        public unsafe PortableDevice[] GetDevices()
        {
            CheckDisposed();

            char **ids;
            uint count;
            // The IDs come back as a CoTaskMem array of CoTaskMem strings, and the caller owns all
            // of them.
            Marshal.ThrowExceptionForHR(manager->GetDevices(&ids, &count));

            var devices = new PortableDevice[count];
            for (int i = 0; i < devices.Length; i++) {
                devices[i] = new PortableDevice(this, ids[i]);
            }
            // Only the array is freed here, because each string now belongs to its PortableDevice,
            // which frees it in ReleaseDevice. For example, with two IDs, two strings pass to
            // devices and one block is freed. With zero devices the array is still freed.
            Marshal.FreeCoTaskMem(new IntPtr(ids));

            return devices;
        }

        internal unsafe string GetDeviceManufacturer(char *id)
        {
            CheckDisposed();
            char *value;
            Marshal.ThrowExceptionForHR(manager->GetDeviceManufacturer(id, &value));
            return NativeString.Take(value);
        }

        internal unsafe string GetDeviceDescription(char *id)
        {
            CheckDisposed();
            char *value;
            Marshal.ThrowExceptionForHR(manager->GetDeviceDescription(id, &value));
            return NativeString.Take(value);
        }

        internal unsafe string GetDeviceFriendlyName(char *id)
        {
            CheckDisposed();
            char *value;
            Marshal.ThrowExceptionForHR(manager->GetDeviceFriendlyName(id, &value));
            return NativeString.Take(value);
        }

        private unsafe void ReleaseManager()
        {
            // The null check makes a second call harmless, and disposed is set either way, so
            // later calls fail in CheckDisposed.
            if (manager != null) {
                manager->Release();
                manager = null;
            }
            disposed = true;
        }
    }
}
