using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Collection of Android packages.
    /// </summary>
    public class AndroidPackageCollection : ReadOnlyCollection<AndroidPackage>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidPackageCollection"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public AndroidPackageCollection(IList<AndroidPackage> list)
            : base(list)
        {
        }
    }
}
