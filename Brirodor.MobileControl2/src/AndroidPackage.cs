using System.IO;

namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Represents an android application package.
    /// </summary>
    public abstract class AndroidPackage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidPackage"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="versionCode">The version code.</param>
        /// <param name="versionName">Name of the version.</param>
        /// <param name="fileName">The package file name.</param>
        public AndroidPackage(string name, int versionCode, string versionName, string fileName)
        {
            // Values are stored as given, with no checks; null names and negative version codes
            // are accepted.
            this.Name = name;
            this.VersionCode = versionCode;
            this.VersionName = versionName;
            this.FileName = fileName;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the name of the version.
        /// </summary>
        /// <value>The name of the version.</value>
        public string VersionName { get; private set; }

        /// <summary>
        /// Gets the version code.
        /// </summary>
        /// <value>The version code.</value>
        public int VersionCode { get; private set; }

        /// <summary>
        /// Package file name including extension, such as "app.apk". Subclasses derive it from a
        /// file path or the last URI segment.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets the package icon.
        /// </summary>
        /// <returns></returns>
        public abstract Stream GetIcon();

        /// <summary>
        /// Gets the package data.
        /// </summary>
        /// <returns></returns>
        public abstract Stream GetData();
    }
}
