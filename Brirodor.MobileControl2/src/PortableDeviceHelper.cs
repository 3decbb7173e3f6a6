using System;
using System.Linq;
using System.Threading;
using Brirodor.Interop.Wpd;

namespace Brirodor.MobileControl2
{
    public static class PortableDeviceHelper
    {
        /// <summary>
        /// Waits the next device is plugged in.
        /// </summary>
        /// <param name="token">Token to cancel the waiting.</param>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="predicate">Condition the device has to meet.</param>
        /// <returns></returns>
        public static PortableDevice WaitForDevice(CancellationToken token, PortableDeviceManager deviceManager, Func<PortableDevice, bool> predicate)
        {
            while (!token.IsCancellationRequested)
            {
                deviceManager.RefreshDeviceList();

                // SingleOrDefault throws if more than one device matches, so the predicate must
                // select at most one device.
                var device = deviceManager.GetDevices()
                    .Where(predicate)
                    .SingleOrDefault();

                if (device != null)
                {
                    return device;
                }

                // Polls every 200 ms. Cancellation is seen only between polls, so returning can
                // lag by up to that interval.
                Thread.Sleep(200);
            }

            // Null means cancellation came before a matching device appeared.
            return null;
        }
    }
}
