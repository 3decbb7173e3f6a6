/*
 * Shell view model that starts the update flow during construction by showing the download step
 * and then starting it.
 */
using System;
using Brirodor.Interop.Wpd;

using Brirodor.Mvvm.ViewModel;
using Brirodor.MobileControl2.Update.ViewModel;

namespace Brirodor.MobileControl2.Update.ViewModel
{
    public class MainViewModel: ShellBase
    {
        public MainViewModel(IMessageService messageService, PortableDeviceManager deviceManager, PackageRepository packageRepository, PackageRepository fallback, string deviceName, string deviceID):
            base(messageService)
        {
            // The fallback repository is not checked here; DownloadPackagesViewModel checks it.
            if (deviceManager == null)
                throw new ArgumentNullException ("deviceManager");
            if (packageRepository == null)
                throw new ArgumentNullException ("packageRepository");

            DownloadPackagesViewModel viewModel = new DownloadPackagesViewModel(deviceManager, packageRepository, fallback, deviceName, deviceID);
            // Shell must be set before Start, because a finished download replaces
            // Shell.CurrentContent.
            viewModel.Shell = this;

            CurrentContent = viewModel;

            viewModel.Start();
        }
    }
}
