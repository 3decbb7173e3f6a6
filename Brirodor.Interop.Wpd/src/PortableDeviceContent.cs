/*
 * Holds a device's content through a native device pointer and a property key collection built
 * once in the constructor. Items fetches the top-level objects by GetItems(null) on first use and
 * caches them. Deleting one item goes through the batch Delete with a one-element array.
 */
using System;
using System.Collections.Generic;

namespace Brirodor.Interop.Wpd {
    
    public partial class PortableDeviceContent : IDisposable {

        private unsafe IPortableDevice *device;
        private unsafe IPortableDeviceContent *content;
        private unsafe IPortableDeviceKeyCollection *propertyKeys;

        private List<PortableDeviceObject> items;
    
        private bool disposed;

        
        public PortableDeviceObjectCollection Items {
            get  {
                // Null means not yet fetched; an empty fetched list is kept and not fetched again.
                if (items == null) {
                    items = GetItems(null);
                }
                
                // The cached list is reused; only the wrapping collection is new on each read.
                return new PortableDeviceObjectCollection(items);
            }
        }
        
        public void Delete(PortableDeviceObject item)
        {
            Delete(new PortableDeviceObject[] { item }, false);
        }
        
        internal unsafe PortableDeviceContent(IPortableDevice *device)
        {
            this.device = device;
            // DevicePropertyKeys hands out this same pointer for the lifetime of the instance.
            propertyKeys = CreatePropertyKeyCollection();
        }
        
        internal unsafe IPortableDeviceKeyCollection *DevicePropertyKeys {
            get { return propertyKeys; }
        }
        
        private void CheckDisposed()
        {
            // The disposed flag is only read here, so this throws only once the flag has been set.
            if (disposed) {
                throw new ObjectDisposedException("PortableDeviceContent");
            }
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                // Only the explicit Dispose path calls ReleaseContent.
                ReleaseContent();
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        
    }
}
