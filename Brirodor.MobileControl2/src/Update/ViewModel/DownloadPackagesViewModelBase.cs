using System.ComponentModel;
using Brirodor.Interop.Wpd;
using Brirodor.Mvvm.ViewModel;

namespace Brirodor.MobileControl2.Update.ViewModel
{
    /// <summary>
    /// View model to download packages from the specified repository.
    /// </summary>
    public abstract class DownloadPackagesViewModelBase : ViewModelBase
    {
        private BackgroundWorker worker;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadPackagesViewModelBase"/> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="deviceManager">The device manager.</param>
        protected DownloadPackagesViewModelBase(PackageRepository repository,
            PortableDeviceManager deviceManager)
        {
            worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                e.Result = repository.GetPackages();
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                // e.Result throws when DoWork failed; no packages are handed on then.
                OnDownloadFinished(e.Error == null ? e.Result as AndroidPackageCollection : null, deviceManager);
            };
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Called when downloading the packages finished.
        /// </summary>
        /// <param name="packages">Collection of downloaded packages, or null when downloading failed.</param>
        /// <param name="deviceManager">Device manager supplied to constructor.</param>
        protected abstract void OnDownloadFinished(AndroidPackageCollection packages, PortableDeviceManager deviceManager);
    }
}
