using System.IO;

namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Android package represented by a file in the filesystem.
    /// </summary>
    public class FileAndroidPackage : AndroidPackage
    {
        private string path;
        private string iconPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileAndroidPackage"/> class.
        /// </summary>
        /// <param name="path">The path to file with package.</param>
        /// <param name="versionCode">Version code of package.</param>
        /// <param name="version">Version of package.</param>
        /// <param name="iconPath">The path to the icon file.</param>
        public FileAndroidPackage(string path, int versionCode, string version, string iconPath)
            : base(Path.GetFileNameWithoutExtension(path), versionCode, version, Path.GetFileName(path))
        {
            // Name drops the extension and FileName keeps it: "C:\pkgs\app.apk" gives Name "app"
            // and FileName "app.apk".
            this.path = path;
            this.iconPath = iconPath;
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <returns></returns>
        public override Stream GetIcon()
        {
            // The file is opened on each call, not at construction, so a missing file fails here.
            // The caller owns and disposes the stream.
            return File.OpenRead(iconPath);
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns></returns>
        public override Stream GetData()
        {
            return File.OpenRead(path);
        }
    }
}
