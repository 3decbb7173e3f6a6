/*
 * Native side of a device. The device owns the CoTaskMem ID string that the manager hands it. Open
 * creates and opens a native IPortableDevice, wraps its content and registers an event callback
 * whose removal event reaches OnDeviceRemoved. CleanUpContent undoes Open in reverse order and
 * tolerates fields that were never set. ReleaseDevice calls CleanUpContent and then frees the ID,
 * so the ID stays valid for Open until the device is released.
 */
using System;
using System.Runtime.InteropServices;

namespace Brirodor.Interop.Wpd {

    public partial class PortableDevice {

        /// <summary>
        /// From here on, this device owns id, a CoTaskMem string.
        /// </summary>
        internal unsafe PortableDevice(PortableDeviceManager manager, char *id)
        {
            this.manager = manager;
            this.id = id;
        }

        /// <summary>
        /// Opens the connection: Content then holds the device's content, and the device's removal
        /// raises DeviceRemoved.
        /// </summary>
        public unsafe void Open(PortableDeviceAccessMode accessMode)
        {
            IPortableDevice *opened;
            Marshal.ThrowExceptionForHR(IPortableDevice.Create(&opened));
            int result = opened->Open(id, (uint)accessMode);
            // A negative HRESULT means the open failed; the created object is released before
            // throwing, since device has not taken it over yet.
            if (result < 0) {
                opened->Release();
                Marshal.ThrowExceptionForHR(result);
            }

            device = opened;
            content = new PortableDeviceContent(device);
            isOpen = true;

            // The callback is registered last, after device, content and isOpen are set, so a
            // removal event reported once Advise returns finds them in place.
            char *adviseCookie;
            callback = IPortableDeviceEventCallback.Create(OnEvent);
            Marshal.ThrowExceptionForHR(device->Advise(callback, &adviseCookie));
            cookie = adviseCookie;
        }

        private void OnEvent(Guid eventID)
        {
            if (eventID == PortableDeviceConstants.WPD_EVENT_DEVICE_REMOVED) {
                OnDeviceRemoved();
            }
        }

        /// <summary>
        /// Disposes the content and closes the native device, which unsubscribes its events.
        /// </summary>
        private unsafe void CleanUpContent()
        {
            isOpen = false;

            if (content != null) {
                content.Dispose();
                content = null;
            }

            if (device != null) {
                // Unadvise is given the cookie, so it must run before the cookie is freed below.
                if (cookie != null) {
                    device->Unadvise(cookie);
                }
                device->Close();
                device->Release();
                device = null;
            }

            if (cookie != null) {
                Marshal.FreeCoTaskMem(new IntPtr(cookie));
                cookie = null;
            }

            // The callback is released only after the device has been unadvised and closed, so the
            // device no longer reports events to it.
            if (callback != null) {
                callback->Release();
                callback = null;
            }
        }

        private unsafe void ReleaseDevice()
        {
            CleanUpContent();

            // Freed last, because it was taken over in the constructor and Open needs it until the
            // device is released.
            Marshal.FreeCoTaskMem(new IntPtr(id));
            id = null;
        }
    }
}
