using System;
using System.Runtime.InteropServices;

namespace Brirodor.Interop.Wpd {

    public partial class PortableDeviceObject {

        /// <summary>
        /// Reads the object's name, original file name and content type, in the order of the
        /// content's DevicePropertyKeys.
        /// </summary>
        private unsafe void Initialize()
        {
            char **values = stackalloc char*[3];
            Marshal.ThrowExceptionForHR(content.DeviceContent->GetValues(objectID, content.DevicePropertyKeys, values));

            name = NativeString.Take(values[0]);
            originalFileName = NativeString.Take(values[1]);
            contentType = ContentTypeGuids.FromGuid(new Guid(NativeString.Take(values[2])));
        }
    }
}
