/*
 * Checks that the download view model passes the repository's package collection and its device
 * manager to OnDownloadFinished, and passes null packages when the repository throws. Two view
 * models run side by side over one manager. Each one records what its override receives and then
 * signals an event, which the test waits on for up to ten seconds before reading the recorded
 * values.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brirodor.Interop.Wpd;
using Brirodor.MobileControl2;
using Brirodor.MobileControl2.Update.ViewModel;
using Xunit;

namespace Brirodor.Tests.MobileControl2
{
    public class DownloadPackagesViewModelBaseTests
    {
        /// <summary>
        /// GetPackages throws while Packages is unset, so a plain new Repository() acts as a
        /// failing source.
        /// </summary>
        private class Repository : PackageRepository
        {
            public AndroidPackageCollection Packages;

            public override AndroidPackageCollection GetPackages()
            {
                if (Packages == null)
                {
                    throw new InvalidOperationException("offline");
                }
                return Packages;
            }
        }

        private class Download : DownloadPackagesViewModelBase
        {
            public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();
            public AndroidPackageCollection Packages;
            public PortableDeviceManager DeviceManager;

            public Download(PackageRepository repository, PortableDeviceManager deviceManager)
                : base(repository, deviceManager)
            {
            }

            /// <summary>
            /// Both fields are stored before Finished is set, so a waiter that sees the signal also
            /// sees both values.
            /// </summary>
            protected override void OnDownloadFinished(AndroidPackageCollection packages, PortableDeviceManager deviceManager)
            {
                Packages = packages;
                DeviceManager = deviceManager;
                Finished.Set();
            }
        }

        [Fact]
        public void DownloadedPackagesAreHandedOnAndAFailureHandsOnNull()
        {
            using (var manager = new PortableDeviceManager())
            {
                var packages = new AndroidPackageCollection(new List<AndroidPackage>());
                var succeeding = new Download(new Repository { Packages = packages }, manager);
                var failing = new Download(new Repository(), manager);

                succeeding.Start();
                failing.Start();

                // Wait returns false if no signal comes within ten seconds, which fails the test
                // instead of hanging it.
                Assert.True(succeeding.Finished.Wait(TimeSpan.FromSeconds(10)));
                Assert.Same(packages, succeeding.Packages);
                Assert.Same(manager, succeeding.DeviceManager);
                Assert.True(failing.Finished.Wait(TimeSpan.FromSeconds(10)));
                Assert.Null(failing.Packages);
            }
        }
    }
}
