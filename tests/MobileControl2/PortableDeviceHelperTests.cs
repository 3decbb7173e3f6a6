/*
 * Tests that WaitForDevice blocks until a device accepted by the filter is plugged in and then
 * returns it, and that it returns null once its token is cancelled. Each call runs on a pool
 * thread. Task.WhenAny against a delay checks whether the call has finished without blocking the
 * test for long.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brirodor.Interop.Wpd;
using Brirodor.MobileControl2;
using Xunit;

namespace Brirodor.Tests.MobileControl2
{
    [Collection("Devices")]
    public class PortableDeviceHelperTests : TestDevices
    {
        [Fact]
        public async Task WaitForDeviceReturnsTheAcceptedDeviceOncePluggedIn()
        {
            Plug("USB#other", "Other", "Internal");
            Task<PortableDevice> waiting = Task.Run(() => PortableDeviceHelper.WaitForDevice(
                CancellationToken.None, manager, d => d.Description == "MC2"));

            // After half a second, the "Other" device that the filter rejects must not have ended
            // the wait.
            Assert.NotSame(waiting, await Task.WhenAny(waiting, Task.Delay(500)));
            Plug("USB#mc2", "MC2", "Internal");

            Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(10000)));
            Assert.Equal("USB#mc2", (await waiting).PnpDeviceID);
        }

        [Fact]
        public async Task WaitForDeviceReturnsNullWhenCancelled()
        {
            var source = new CancellationTokenSource();
            Task<PortableDevice> waiting = Task.Run(() => PortableDeviceHelper.WaitForDevice(
                source.Token, manager, d => true));

            source.CancelAfter(300);

            Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(10000)));
            Assert.Null(await waiting);
        }
    }
}
