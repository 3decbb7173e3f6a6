/*
 * Supplies the view models for waiting on a device and for installing packages from a portable
 * device root object.
 */
using Brirodor.Mvvm.ViewModel;
using Brirodor.Interop.Wpd;

namespace Brirodor.MobileControl2.Update.ViewModel
{
    public interface IViewModelFactory
    {
        ViewModelBase GetWaitForDeviceViewModel();
        ViewModelBase GetInstallPackagesViewModel(PortableDeviceObject root);
    }
}
