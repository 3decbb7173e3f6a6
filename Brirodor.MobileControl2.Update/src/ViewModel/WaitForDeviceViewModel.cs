/*
 * Waits in the background for a matching portable device and lets the user continue once one is
 * connected. The constructor wraps each package in a view model and starts the search. A device
 * that is found is opened read-write and watched for removal; removing it disposes the device and
 * restarts the search. Continue finds the ApkInstall folder on the device and hands the device,
 * the folder and the packages to the install step. A failed search shows an error and shuts down
 * with code 2, and a cancelled search shuts down with code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Brirodor.Interop.Wpd;
using Brirodor.Mvvm.Commands;
using Brirodor.Mvvm.ViewModel;
using IO = System.IO;
using Brirodor.MobileControl2.ViewModel;
using Brirodor.MobileControl2.Update.Resources;
using Brirodor.MobileControl2.Update.ViewModel;


namespace Brirodor.MobileControl2.Update.ViewModel
{
    public sealed class WaitForDeviceViewModel: ViewModelBase
    {
        /// <summary>
        /// One token source serves every search this instance starts, so the single Cancel in
        /// Dispose stops whichever search is running.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private IEnumerable<AndroidPackage> packages;
        private List<AndroidPackageViewModel> packageViewModels;
        private PortableDeviceManager deviceManager;
        private PortableDevice device;
        private string deviceName;
        private string deviceID;


        public WaitForDeviceViewModel(IEnumerable<AndroidPackage> packages, PortableDeviceManager deviceManager, string deviceName, string deviceID)
        {
            if (deviceManager == null)
                throw new ArgumentNullException("deviceManager");

            this.packages = packages;
            // packages must not be null, because Select throws ArgumentNullException before any
            // search starts.
            this.packageViewModels = packages.Select(pkg => new AndroidPackageViewModel(pkg)).ToList();
            this.deviceManager = deviceManager;
            this.deviceName = deviceName;
            this.deviceID = deviceID;

            // Continue is enabled only while a device is set; InvalidateRequerySuggested makes WPF
            // check this again after the device changes.
            ContinueCommand = new RelayCommand(
                obj => SetNextViewModel(),
                obj => device != null);

            StartFindDevice();
        }

        public IEnumerable<AndroidPackageViewModel> Packages
        {
            get { return packageViewModels; }
        }

        public bool DeviceAvailable { get { return device != null; } }

        public string ConnectYourDevice
        {
            get { return string.Format(System.Globalization.CultureInfo.CurrentUICulture, Strings.ConnectYourDevice, deviceName); }
        }

        public RelayCommand ContinueCommand
        {
            get;
            private set;
        }

        protected override void Dispose(bool disposing)
        {
            // Cancel the async wait when terminate application.
            if (disposing)
            {
                tokenSource.Cancel();
            }

            base.Dispose(disposing);
        }

        private bool IsSupported(PortableDevice device)
        {
            // A device matches only when its manufacturer is exactly BRIRODOR and its description
            // equals the configured device ID; string == compares ordinally and is case-sensitive.
            return device.Manufacturer == "BRIRODOR" && device.Description == this.deviceID;
        }

        private void StartFindDevice()
        {
            CancellationToken token = tokenSource.Token;

            // The first continuation runs whether the search succeeded, failed or was cancelled,
            // and it checks for a fault before it checks for cancellation.
            Task.Factory.StartNew(() =>
							  PortableDeviceHelper.WaitForDevice(token, deviceManager, IsSupported), token)
                .ContinueWith(
                    t =>
                    {
                        if (t.Exception != null)
                         {
                            Shell.ShowErrorMessage(t.Exception);
                            Shell.Shutdown(2);
                            return;
                        } else if (t.IsCanceled)
                        {
                            Shell.Shutdown(1);
                            return;
                        }

                        SetDevice(t.Result);
                    })
                .ContinueWith(t =>
                    {
                        // Runs only when the first continuation itself throws, for example when
                        // opening the found device in SetDevice fails, and ends the application
                        // with code 2.
                        Shell.ShowErrorMessage(t.Exception);
                        Shell.Shutdown(2);
                        return;
                    }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ClearDevice()
        {
            if (device != null)
            {
                // Unsubscribe before disposing so the disposed device no longer calls back into
                // this view model.
                device.DeviceRemoved -= OnDeviceRemoved;
                device.Dispose();
            }

            device = null;

            OnPropertyChanged(() => DeviceAvailable);

            // The command state is checked again through UIInvoke so the Continue button is
            // updated on the UI thread.
            UIInvoke(() => CommandManager.InvalidateRequerySuggested ());

            // Restart "Wait For Device" since device is unplugged
            StartFindDevice();
        }

        private void SetDevice(PortableDevice device)
        {
            this.device = device;
            // The device is opened read-write before the removal handler is attached and before
            // Continue is enabled.
            this.device.Open(PortableDeviceAccessMode.ReadWrite);
            this.device.DeviceRemoved += OnDeviceRemoved;

            OnPropertyChanged(() => DeviceAvailable);

            UIInvoke(() => CommandManager.InvalidateRequerySuggested ());
        }

        private void SetNextViewModel()
        {
            try
            {
                // Continue is disabled while no device is set, so this guard throws only if the
                // command runs anyway; the exception is not an IOException and is not caught
                // below.
                if (device == null) throw new InvalidOperationException("Device is not available");

                // Looks for a child named ApkInstall under the first item of the device content.
                // First throws if the content has no items, and SingleOrDefault throws if two
                // children share the name; the catch below does not handle either case.
                var apkInstallDirectory = device.Content.Items.First()
                    .Items.Where(i => i.Name == "ApkInstall")
                    .SingleOrDefault();

                if (apkInstallDirectory == null)
                {
                    Shell.ShowErrorMessage("ApkInstall directory not found.");
                    Shell.Shutdown(2);
                    return;
                }

                // Stop listening for removal before the install step takes the device, so a later
                // unplug no longer clears the device here or restarts the search.
                device.DeviceRemoved -= OnDeviceRemoved;
                Shell.CurrentContent = new InstallPackagesViewModel(device, apkInstallDirectory, this.packages);
            }
            catch (IO.IOException)
            {
                // On an IOException the device is dropped, a new search starts, and this view is
                // shown again.
                Shell.ShowErrorMessage("Lost connection to device.");
                ClearDevice();
                Shell.CurrentContent = this;
            }
        }

        void OnDeviceRemoved(object sender, EventArgs e)
        {
            ClearDevice();
        }
    }
}
