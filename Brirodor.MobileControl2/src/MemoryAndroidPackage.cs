using System;
using System.IO;

namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Android package represented by a file in the memory.
    /// </summary>
    public class MemoryAndroidPackage : AndroidPackage
    {
        private byte[] icon;
        private byte[] data;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryAndroidPackage"/> class.
        /// </summary>
        /// <param name="name">Package name.</param>
        /// <param name="versionCode">Version code.</param>
        /// <param name="versionName">Name of the version.</param>
        /// <param name="fileName">Package file name.</param>
        /// <param name="icon">The package icon.</param>
        /// <param name="data">Package content.</param>
        public MemoryAndroidPackage(string name, int versionCode, string versionName, string fileName, byte[] icon, byte[] data)
            : base(name, versionCode, versionName, fileName)
        {
            // Arrays are kept by reference, not copied, so later changes by the caller show
            // through.
            this.icon = icon;
            this.data = data;
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <returns></returns>
        public override Stream GetIcon()
        {
            // Each call wraps the stored array in a fresh stream at position 0, so callers never
            // share a read position.
            return new MemoryStream(icon);
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns></returns>
        public override Stream GetData()
        {
            return new MemoryStream(data);
        }
    }
}
