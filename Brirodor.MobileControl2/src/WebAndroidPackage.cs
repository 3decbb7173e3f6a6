using System;
using System.IO;
using System.Net;

namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Represents Android package hosted on the web server with background download feature.
    /// </summary>
    public class WebAndroidPackage : AndroidPackage
    {
        private string packageUri;
        private string iconUri;
        private byte[] icon;
        private byte[] data;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebAndroidPackage"/> class.
        /// </summary>
        /// <param name="name">Package name.</param>
        /// <param name="versionCode">Version code.</param>
        /// <param name="versionName">Name of the version.</param>
        /// <param name="packageUri">URI of the package.</param>
        /// <param name="iconUri">URI of the icon.</param>
        public WebAndroidPackage(string name, int versionCode, string versionName,
            string packageUri, string iconUri)
            : base(name, versionCode, versionName, ExtractFileName(packageUri))
        {
            this.packageUri = packageUri;
            this.iconUri = iconUri;
        }

        /// <summary>
        /// Blocks until both downloads finish. Until each one succeeds, its field stays null and
        /// the matching getter throws.
        /// </summary>
        public void Download()
        {
            var client = new WebClient();
            // The icon is fetched first; if the package download then fails, GetIcon works while
            // GetData still throws.
            icon = client.DownloadData(iconUri);
            data = client.DownloadData(packageUri);
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <returns></returns>
        public override Stream GetIcon()
        {
            if (icon == null)
            {
                throw new InvalidOperationException("Call Download() first.");
            }

            return new MemoryStream(icon);
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns></returns>
        public override Stream GetData()
        {
            if (data == null)
            {
                throw new InvalidOperationException("Call Download() first.");
            }

            return new MemoryStream(data);
        }

        private static string ExtractFileName(string uri)
        {
            int index = uri.LastIndexOfAny(new[] { '\\', '/' });
            return uri.Substring(index + 1);
        }
    }
}
