namespace Brirodor.Interop.Wpd {

    /// <summary>
    /// Access asked for when a device is opened (WPD_CLIENT_DESIRED_ACCESS: GENERIC_READ | GENERIC_WRITE).
    /// </summary>
    public enum PortableDeviceAccessMode : uint {
        ReadWrite = 0xC0000000
    }
}
