/*
 * Installs a list of packages on a device one at a time: each switch shows the next package and
 * starts a background upload into the given root folder. Busy stays true while an upload runs, and
 * together with HasNext it enables the SwitchToNextPackage command, so the next package can only
 * start after the previous upload finished. A subclass starts the sequence with ShowFirstPackage,
 * and losing the device or an upload error shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Brirodor.Interop.Wpd;
using Brirodor.Mvvm.Commands;
using Brirodor.Mvvm.ViewModel;

namespace Brirodor.MobileControl2.ViewModel
{
    public abstract class InstallPackagesViewModelBase : ViewModelBase
    {
        private PortableDevice device;
        private PortableDeviceObject root;
        private List<AndroidPackage> packages = new List<AndroidPackage>();
        private int packageIndex;

        protected InstallPackagesViewModelBase(PortableDevice device, PortableDeviceObject root,
            IEnumerable<AndroidPackage> packages)
        {
            this.device = device;
            this.device.DeviceRemoved += OnDeviceRemoved;
            this.root = root;
            this.packages.AddRange(packages);

            // The command is enabled only while packages remain and no upload is running.
            SwitchToNextPackage = new RelayCommand(obj => SwitchToNextPackageImpl(),
                obj => HasNext && !Busy);
        }

        public bool HasNext
        {
            // packageIndex counts the packages already shown, so 3 packages with index 3 means the
            // last one has started.
            get { return packageIndex < packages.Count; }
        }

        public bool Busy { get; private set; }

        public AndroidPackageViewModel CurrentPackage { get; private set; }

        public int PackageNumber { get; private set; }

        public int PackageCount
        {
            get { return packages.Count; }
        }

        public ICommand SwitchToNextPackage { get; private set; }

        protected PortableDevice Device
        {
            get { return device; }
        }

        protected void ShowFirstPackage()
        {
            // This needs at least one package, because an empty list makes the indexer throw.
            SwitchToNextPackageImpl();
        }

        protected virtual void OnDeviceRemoved(object sender, EventArgs e)
        {
            // A removal after the last upload has finished is not treated as an error.
            if (HasNext || Busy)
            {
                Shell.ShowErrorMessage("Lost device connection.");
                Shell.Shutdown(1);
            }
        }

        protected virtual void OnUploadFinished(Exception error)
        {
            if (error != null)
            {
                Shell.ShowErrorMessage(error);
                Shell.Shutdown(2);
            }

            Busy = false;
            OnPropertyChanged(() => Busy);

            // UIInvoke runs the requery on the UI thread so the command's enabled state reflects
            // that Busy has been cleared.
            UIInvoke(() =>
                CommandManager.InvalidateRequerySuggested()
            );
        }

        private void SwitchToNextPackageImpl()
        {
            AndroidPackage package = packages[packageIndex];

            CurrentPackage = new AndroidPackageViewModel(package);
            // PackageNumber is one-based: index 0 shows as package 1 and leaves the index at 1.
            PackageNumber = packageIndex + 1;
            packageIndex++;

            OnPropertyChanged(() => HasNext);
            OnPropertyChanged(() => PackageNumber);
            OnPropertyChanged(() => CurrentPackage);

            InstallPackage(package);
        }

        private void InstallPackage(AndroidPackage package)
        {
            Busy = true;
            OnPropertyChanged(() => Busy);

            // create worker which sends package to device
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                UploadPackage(package);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                // Exceptions from the upload arrive here as e.Error instead of being thrown.
                OnUploadFinished(e.Error);
            };
            worker.RunWorkerAsync();
        }

        private void UploadPackage(AndroidPackage package)
        {
            using (Stream stream = package.GetData())
            {
                // check if this file exists and delete it
                PortableDeviceObject existingObject = root.Items
                    .Where(i => i.OriginalFileName == package.FileName)
                    .SingleOrDefault();

                // An object with the same original file name is deleted first so the upload
                // replaces it, and SingleOrDefault throws if the folder holds more than one such
                // object.
                if (existingObject != null)
                {
                    root.Delete(existingObject);
                }

                root.Upload(ContentType.Application, package.FileName, package.Name, stream);
            }
        }
    }
}
