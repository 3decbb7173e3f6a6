/*
 * Wraps a package for display, passing its name and version name through and turning its icon
 * stream into a bitmap on demand.
 */
using System;
using Brirodor.Mvvm.ViewModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace Brirodor.MobileControl2.ViewModel
{
    public class AndroidPackageViewModel : ViewModelBase
    {
        private AndroidPackage package;
        private BitmapImage icon;

        public AndroidPackageViewModel(AndroidPackage package)
        {
            this.package = package;
        }

        public string Name
        {
            get { return package.Name; }
        }

        public string Version
        {
            get { return package.VersionName; }
        }

        public ImageSource Icon
        {
            get
            {
                // The bitmap is built on the first read and cached, so GetIcon is opened once per
                // view model.
                if (icon == null)
                {
                    icon = new BitmapImage();
                    icon.BeginInit();
                    icon.StreamSource = package.GetIcon();
                    icon.EndInit();
                }

                return icon;
            }
        }
    }
}
