/*
 * Download step of the update flow. When the base class reports that the download has finished,
 * the package list is passed to the wait-for-device step, which becomes the shell's content. If no
 * list is given, the fallback repository's list is used instead.
 */
using System;
using Brirodor.Interop.Wpd;
using Brirodor.MobileControl2.Update.ViewModel;


namespace Brirodor.MobileControl2.Update.ViewModel
{
    public class DownloadPackagesViewModel : DownloadPackagesViewModelBase
    {
        private PackageRepository fallback;
        private string deviceName;
        private string deviceID;

        public DownloadPackagesViewModel(PortableDeviceManager deviceManager, PackageRepository repository, PackageRepository fallback, string deviceName, string deviceID):
            base(repository, deviceManager)
        {
	        // Only the fallback is checked here; the device name and ID are passed on without a
	        // check.
	        if (fallback == null)
	            throw new ArgumentNullException("fallback");

            this.fallback = fallback;
            this.deviceName = deviceName;
            this.deviceID = deviceID;
        }

		protected override void OnDownloadFinished(AndroidPackageCollection packages, PortableDeviceManager deviceManager)
        {
            // When no list is passed in, the packages come from the fallback repository instead.
            if (packages == null)
                packages = fallback.GetPackages();
            
			Shell.CurrentContent = new WaitForDeviceViewModel(packages, deviceManager, deviceName, deviceID);
        }
    }
}
