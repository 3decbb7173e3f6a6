using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brirodor.Interop.Wpd {

    /// <summary>
    /// Read-only collection of device objects.
    /// </summary>
    public class PortableDeviceObjectCollection : ReadOnlyCollection<PortableDeviceObject> {

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableDeviceObjectCollection"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public PortableDeviceObjectCollection(IList<PortableDeviceObject> list)
            : base(list)
        {
        }
    }
}
