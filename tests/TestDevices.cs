using System;
using System.IO;
using Brirodor.Interop.Wpd;
using Xunit;

namespace Brirodor.Tests
{
    /// <summary>
    /// Base of the tests on devices of the WPD stand-in: folders in a temporary WPD_DEVICES
    /// directory, seen through a device manager. The variable is process-wide, so every test class
    /// that derives from this joins the "Devices" collection.
    /// </summary>
    public abstract class TestDevices : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "wpd-" + Guid.NewGuid().ToString("N"));
        protected readonly PortableDeviceManager manager;

        protected TestDevices()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("WPD_DEVICES", Root);
            manager = new PortableDeviceManager();
        }

        /// <summary>
        /// Makes a device, its storage and the given folders in it; the device appears whole.
        /// </summary>
        protected string Plug(string id, string description, string storage, params string[] folders)
        {
            string staging = Path.Combine(Path.GetTempPath(), "wpd-" + Guid.NewGuid().ToString("N"));
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(Path.Combine(staging, storage, folder));
            }
            Directory.CreateDirectory(Path.Combine(staging, storage));
            File.WriteAllText(Path.Combine(staging, "device.xml"), string.Format(
                "<device manufacturer=\"BRIRODOR\" description=\"{0}\" friendlyName=\"{1} handheld\"/>", description, id));

            string path = Path.Combine(Root, id);
            Directory.Move(staging, path);
            return path;
        }

        public void Dispose()
        {
            manager.Dispose();
            Environment.SetEnvironmentVariable("WPD_DEVICES", null);
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("Devices", DisableParallelization = true)]
    public class DevicesCollection
    {
    }
}
