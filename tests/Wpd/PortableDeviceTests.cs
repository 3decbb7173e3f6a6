/*
 * Tests the portable device classes against device folders that TestDevices plugs in. It covers
 * listing devices and their properties, browsing the first storage of an opened device, uploading
 * and deleting a file, and the DeviceRemoved event. The manager's list is a snapshot that changes
 * only on RefreshDeviceList. A device must be opened before its Content can be read, and objects
 * keep their parent and identity across repeated reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Brirodor.Interop.Wpd;
using Xunit;

namespace Brirodor.Tests.Wpd
{
    [Collection("Devices")]
    public class PortableDeviceTests : TestDevices
    {
        [Fact]
        public void ManagerListsConnectedDevicesWithTheirProperties()
        {
            string first = Plug("USB#first", "MC2", "Internal");
            manager.RefreshDeviceList();

            PortableDevice device = manager.GetDevices().Single();
            Assert.Equal("USB#first", device.PnpDeviceID);
            Assert.Equal("BRIRODOR", device.Manufacturer);
            Assert.Equal("MC2", device.Description);
            Assert.Equal("USB#first handheld", device.FriendlyName);

            Plug("USB#second", "MC3", "Internal");
            Directory.Delete(first, true);
            // Without a refresh, the list still shows the first device even though its folder is
            // gone and a second device has been plugged in.
            Assert.Equal("USB#first", manager.GetDevices().Single().PnpDeviceID);

            manager.RefreshDeviceList();
            Assert.Equal("USB#second", manager.GetDevices().Single().PnpDeviceID);

            manager.Dispose();
            // A disposed manager refuses GetDevices with ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => manager.GetDevices());
        }

        [Fact]
        public void OpenedDeviceShowsTheFoldersOfItsFirstStorage()
        {
            Plug("USB#dev", "MC2", "Internal", "ApkInstall", "Music");
            manager.RefreshDeviceList();
            PortableDevice device = manager.GetDevices().Single();

            // Content throws InvalidOperationException until Open is called.
            Assert.Throws<InvalidOperationException>(() => device.Content);
            device.Open(PortableDeviceAccessMode.ReadWrite);

            PortableDeviceObject storage = device.Content.Items.First();
            Assert.Equal("Internal", storage.Name);
            // The storage is a top-level functional object with no parent, and its plugged folders
            // appear as its items.
            Assert.Null(storage.Parent);
            Assert.Equal(ContentType.FunctionalObject, storage.ContentType);
            Assert.Equal(new[] { "ApkInstall", "Music" }, storage.Items.Select(i => i.Name));
            Assert.All(storage.Items, i => Assert.Same(storage, i.Parent));
            // Reading Items again returns the same storage object, not a new wrapper.
            Assert.Same(device.Content.Items.First(), storage);

            device.Dispose();
        }

        [Fact]
        public void UploadAddsAFileAndDeleteRemovesIt()
        {
            string path = Plug("USB#dev", "MC2", "Internal", "ApkInstall");
            manager.RefreshDeviceList();
            PortableDevice device = manager.GetDevices().Single();
            device.Open(PortableDeviceAccessMode.ReadWrite);
            PortableDeviceObject folder = device.Content.Items.First().Items.Single();
            string file = Path.Combine(path, "Internal", "ApkInstall", "app.apk");

            // The file on disk is named after the second argument. The uploaded item's Name is the
            // third argument, and its OriginalFileName is the second.
            folder.Upload(ContentType.Application, "app.apk", "app", new MemoryStream(new byte[] { 1, 2, 3 }));

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
            PortableDeviceObject uploaded = folder.Items.Single();
            Assert.Equal("app", uploaded.Name);
            Assert.Equal("app.apk", uploaded.OriginalFileName);

            // Delete accepts only a direct child. The storage refuses a file that sits in its
            // subfolder with ArgumentException, while that file's own folder deletes it.
            Assert.Throws<ArgumentException>(() => device.Content.Items.First().Delete(uploaded));
            folder.Delete(uploaded);

            Assert.False(File.Exists(file));
            Assert.Empty(folder.Items);
            // A deleted object is disposed, so reading its Items throws.
            Assert.Throws<ObjectDisposedException>(() => uploaded.Items);

            device.Dispose();
        }

        [Fact]
        public void DeviceWhoseFolderGoesAwayRaisesDeviceRemoved()
        {
            string path = Plug("USB#dev", "MC2", "Internal");
            manager.RefreshDeviceList();
            PortableDevice device = manager.GetDevices().Single();
            device.Open(PortableDeviceAccessMode.ReadWrite);
            var removed = new ManualResetEventSlim();
            bool contentClosed = false;
            device.DeviceRemoved += (s, e) =>
            {
                // Content must already be closed when DeviceRemoved fires. The handler then
                // disposes the device itself before signalling.
                contentClosed = Throws<InvalidOperationException>(() => device.Content);
                device.Dispose();
                removed.Set();
            };

            Directory.Delete(path, true);

            Assert.True(removed.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(contentClosed);
        }

        /// <summary>
        /// Returns whether the action threw T, so the check can run inside an event handler and its
        /// result can be asserted on the test thread. Exceptions of any other type still propagate.
        /// </summary>
        private static bool Throws<T>(Func<object> action) where T : Exception
        {
            try
            {
                action();
                return false;
            }
            catch (T)
            {
                return true;
            }
        }
    }
}
