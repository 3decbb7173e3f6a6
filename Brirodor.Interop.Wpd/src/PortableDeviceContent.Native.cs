using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Brirodor.Interop.Wpd {

    public partial class PortableDeviceContent {

        /// <summary>
        /// The native content, fetched from the device on first use.
        /// </summary>
        internal unsafe IPortableDeviceContent *DeviceContent {
            get {
                CheckDisposed();
                if (content == null) {
                    IPortableDeviceContent *fetched;
                    Marshal.ThrowExceptionForHR(device->Content(&fetched));
                    content = fetched;
                }

                return content;
            }
        }

        /// <summary>
        /// Deletes the items from the device; each leaves its parent's items and is disposed.
        /// </summary>
        public unsafe void Delete(PortableDeviceObject[] items, bool recursive)
        {
            char **ids = stackalloc char*[items.Length];
            for (int i = 0; i < items.Length; i++) {
                ids[i] = items[i].ObjectID;
            }

            uint options = recursive
                ? PortableDeviceConstants.PORTABLE_DEVICE_DELETE_WITH_RECURSION
                : PortableDeviceConstants.PORTABLE_DEVICE_DELETE_NO_RECURSION;
            Marshal.ThrowExceptionForHR(DeviceContent->Delete(options, ids, (uint)items.Length));

            foreach (PortableDeviceObject item in items) {
                if (item.Parent != null) {
                    item.Parent.RemoveItem(item);
                } else if (this.items != null) {
                    this.items.Remove(item);
                }
                item.Dispose();
            }
        }

        /// <summary>
        /// The children of parent, or for null the device's top-level objects (its storages).
        /// </summary>
        internal unsafe List<PortableDeviceObject> GetItems(PortableDeviceObject parent)
        {
            char **ids;
            uint count;
            fixed (char *deviceObjectID = PortableDeviceConstants.WPD_DEVICE_OBJECT_ID) {
                char *parentID = parent == null ? deviceObjectID : parent.ObjectID;
                Marshal.ThrowExceptionForHR(DeviceContent->EnumObjects(parentID, &ids, &count));
            }

            var list = new List<PortableDeviceObject>((int)count);
            try {
                for (int i = 0; i < count; i++) {
                    list.Add(new PortableDeviceObject(this, parent, ids[i]));
                }
            } finally {
                Marshal.FreeCoTaskMem(new IntPtr(ids));
            }

            return list;
        }

        /// <summary>
        /// Uploads data as a new child of parent, which joins the parent's items.
        /// </summary>
        internal unsafe void UploadNewObject(PortableDeviceObject parent, ContentType contentType,
            string fileName, string objectName, Stream data)
        {
            // The parent's children are loaded before the upload, so the new object joins them once.
            PortableDeviceObjectCollection siblings = parent.Items;

            byte[] bytes;
            using (var buffer = new MemoryStream()) {
                data.CopyTo(buffer);
                bytes = buffer.ToArray();
            }

            Guid type = ContentTypeGuids.ToGuid(contentType);
            char *objectID;
            fixed (char *name = objectName, file = fileName)
            fixed (byte *bytesPointer = bytes) {
                Marshal.ThrowExceptionForHR(DeviceContent->CreateObjectWithPropertiesAndData(
                    parent.ObjectID, name, file, &type, bytesPointer, (uint)bytes.Length, &objectID));
            }

            parent.AddItem(new PortableDeviceObject(this, parent, objectID));
        }

        /// <summary>
        /// The properties that PortableDeviceObject reads, in the order that it reads them: name,
        /// original file name, content type.
        /// </summary>
        private unsafe IPortableDeviceKeyCollection *CreatePropertyKeyCollection()
        {
            IPortableDeviceKeyCollection *keys;
            Marshal.ThrowExceptionForHR(IPortableDeviceKeyCollection.Create(&keys));

            PROPERTYKEY name = PortableDeviceConstants.WPD_OBJECT_NAME;
            PROPERTYKEY originalFileName = PortableDeviceConstants.WPD_OBJECT_ORIGINAL_FILE_NAME;
            PROPERTYKEY contentType = PortableDeviceConstants.WPD_OBJECT_CONTENT_TYPE;
            keys->Add(&name);
            keys->Add(&originalFileName);
            keys->Add(&contentType);

            return keys;
        }

        /// <summary>
        /// Disposes the cached top-level items and releases the native objects; the device pointer
        /// belongs to the device.
        /// </summary>
        private unsafe void ReleaseContent()
        {
            if (disposed) {
                return;
            }
            disposed = true;

            if (items != null) {
                foreach (PortableDeviceObject item in items) {
                    item.Dispose();
                }
                items = null;
            }

            if (propertyKeys != null) {
                propertyKeys->Release();
                propertyKeys = null;
            }

            if (content != null) {
                content->Release();
                content = null;
            }

            device = null;
        }
    }
}
