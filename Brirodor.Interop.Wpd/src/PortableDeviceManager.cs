/*
 * Owns a native device manager pointer. CheckDisposed throws ObjectDisposedException once the
 * disposed flag is set, and Dispose(true) hands cleanup to ReleaseManager before suppressing
 * finalization.
 */
namespace Brirodor.Interop.Wpd {
   
    public partial class PortableDeviceManager: System.IDisposable {
        
        private unsafe IPortableDeviceManager *manager;
        private bool disposed;
        
        private void CheckDisposed()
        {
            if (disposed) {
                throw new System.ObjectDisposedException("PortableDeviceManager");
            }
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                ReleaseManager();
            }
        }       
    
        public void Dispose() 
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
