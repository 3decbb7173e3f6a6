/*
 * Wraps one portable device identified by a native Plug and Play ID string. Its descriptive
 * strings are fetched through the manager on every read, and Content is available only once a
 * connection is open. OnDeviceRemoved cleans up the content, drops the native device pointer, then
 * raises DeviceRemoved.
 */
using System;

namespace Brirodor.Interop.Wpd {
    public partial class PortableDevice : System.IDisposable {
        
        public event EventHandler DeviceRemoved;

        private bool isOpen;
        private PortableDeviceManager manager;
        /// <summary>
        /// A null-terminated native string that is passed directly to the manager lookups;
        /// PnpDeviceID copies it into a new managed string on each read.
        /// </summary>
        private unsafe char *id;

        private unsafe IPortableDevice *device;
        private unsafe IPortableDeviceEventCallback *callback;
        private unsafe char *cookie;

        private PortableDeviceContent content;
    
        public unsafe string Manufacturer {
            get { return manager.GetDeviceManufacturer(id); }
        }

        public unsafe string Description {
            get { return manager.GetDeviceDescription(id); }
        }
        
        public unsafe string FriendlyName {
            get { return manager.GetDeviceFriendlyName(id); }
        }

        public unsafe string PnpDeviceID {
            get { return new string(id); }
        }
        
        public PortableDeviceContent Content {
            get {
                // Access is refused until isOpen is set; the content field itself is returned, not
                // rebuilt.
                if (!isOpen) {
                    throw new InvalidOperationException("Connection to device not open.");
                }
                
                return content;
            }
        }

        internal unsafe void OnDeviceRemoved() 
        {
            CleanUpContent();
            
            // This is cleared only after CleanUpContent has run, so that step still sees the
            // device pointer.
            device = null;
            
            // The local copy keeps the call from throwing NullReferenceException if the last
            // handler unsubscribes on another thread between the check and the call.
            var handler = DeviceRemoved;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released.
            if (disposing) {
                ReleaseDevice();
            }
        }
        
        public void Dispose() 
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
