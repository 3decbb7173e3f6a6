/*
 * Represents one object in a device's content tree, holding its native object ID, its parent and a
 * lazily loaded list of children. Children come from content.GetItems(this) on first access
 * through Items, AddItem or RemoveItem, and those two methods keep the cached list in step.
 * Uploads and deletions are passed to the shared PortableDeviceContent. Disposing frees the native
 * ID and marks the object deleted, after which child access and path uploads throw.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Brirodor.Interop.Wpd {
    public partial class PortableDeviceObject : System.IDisposable {

        private bool disposed;
        /// <summary>
        /// Freed with Marshal.FreeCoTaskMem, so it must be allocated in COM task memory.
        /// </summary>
        private unsafe char *objectID;
        
        private string name;
        private string originalFileName;
        private ContentType contentType;
        
        private PortableDeviceContent content;
        
        // holds the parent of this object, or null if it is the root object
        private PortableDeviceObject parent;
        
        // holds the items contained within this object
        private System.Collections.Generic.List<PortableDeviceObject> items;
        
        public PortableDeviceObject Parent {
            get { return parent; }    
        }

        public string Name {
            get { return name; }   
        }
        
        public string OriginalFileName {
            get { return originalFileName; }
        }
        
        public ContentType ContentType {
            get { return contentType; }
        }
        
        public PortableDeviceObjectCollection Items {
            get { 
                EnsureItems();  
                // The list is fetched once; each read wraps that same list in a new collection.
                return new PortableDeviceObjectCollection(items);         
            }
        }
        
        public void Upload(ContentType contentType, string fileName, string objectName, System.IO.Stream data) {
            // The stream is handed over as is and is not closed here.
            content.UploadNewObject(this, contentType, fileName, objectName, data);
        }
       
        public void Upload(ContentType contentType, string path) 
        {
            CheckDisposed();

            // For "C:\music\song.mp3", fileName is "song.mp3" and objectName is "song".
            string fileName = System.IO.Path.GetFileName(path);
            string objectName = System.IO.Path.GetFileNameWithoutExtension(path);

            // open a connection to the file; it is closed also when the upload throws
            using (FileStream s = new FileStream(path, System.IO.FileMode.Open, FileAccess.Read))
            {
                // upload the data to the device
                content.UploadNewObject(this, contentType, fileName, objectName, s);
            }
        }
       
        public void Delete(PortableDeviceObject item) 
        {
            // This is a reference check, so only direct children pass; a grandchild throws here.
            if (item.parent != this) {                
                throw new ArgumentException("Item is not contained in parent");
            }
            content.Delete(item);
        }
       
        unsafe internal PortableDeviceObject(PortableDeviceContent content, PortableDeviceObject parent, char *objectID) 
        {
            this.content = content;
            this.parent = parent;
            // The pointer is stored, not copied, and this object frees it on Dispose.
            this.objectID = objectID;
            
            Initialize();
        }
        
        internal void AddItem(PortableDeviceObject item) 
        {
            // Fetching first means the new item joins the full child list rather than a list that
            // has not been loaded.
            EnsureItems();
            items.Add(item);
        }
        
        internal void RemoveItem(PortableDeviceObject item) 
        {
            EnsureItems();
            items.Remove(item);
        }
        
        internal unsafe char *ObjectID {
            get { return objectID; }
        }
        
        private unsafe void ReleaseObjectID()
        {
            // The flag is set before freeing, so later Items, AddItem, RemoveItem and path uploads
            // throw, while Name, Parent and the other stored fields stay readable.
            disposed = true;
            Marshal.FreeCoTaskMem(new IntPtr(objectID));
            // Afterwards ObjectID returns null instead of a freed address, and a second Dispose
            // passes a zero pointer, which FreeCoTaskMem ignores.
            objectID = null;
        }
        
        private void EnsureItems()
        {
            CheckDisposed();
            // Null marks the children as not yet loaded.
            if (items == null) {
                items = content.GetItems(this);
            }
        }
        
        private void CheckDisposed()
        {
            if (disposed) {
                throw new ObjectDisposedException("PortableDeviceObject", "Cannot access a deleted object.");
            }
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                // Only the explicit Dispose path frees the native ID.
                ReleaseObjectID();
            }
        }
                
        public void Dispose() 
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
