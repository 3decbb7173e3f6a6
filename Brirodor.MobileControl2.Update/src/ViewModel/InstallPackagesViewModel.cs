/*
 * Install step that adds an exit command to the base install view model and shows the first
 * package as soon as the view model is built.
 */
using System.Collections.Generic;
using Brirodor.Interop.Wpd;
using Brirodor.MobileControl2.ViewModel;
using Brirodor.Mvvm.Commands;


namespace Brirodor.MobileControl2.Update.ViewModel
{
    public class InstallPackagesViewModel: InstallPackagesViewModelBase
    {
        public InstallPackagesViewModel(PortableDevice device, PortableDeviceObject root, IEnumerable<AndroidPackage> packages):
            base(device, root, packages)
        {
			// Exit is enabled only when there is no next package and no work is running; it shuts
			// down with exit code 0.
			ExitApplication = new RelayCommand(
				obj => Shell.Shutdown(0),
				obj => !HasNext && !Busy);

			ShowFirstPackage();
        }

        public System.Windows.Input.ICommand ExitApplication
        {
            get;
            private set;
        }
    }
}
