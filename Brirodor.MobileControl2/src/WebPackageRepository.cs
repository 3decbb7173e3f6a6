/*
 * Reads the package index from a URL, fetching it on first use and caching it for the lifetime of
 * the instance, so Version, the package lists and the removal names all come from the same
 * download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Repository of packages available via WWW.
    /// </summary>
    public class WebPackageRepository : XmlRepository
    {
        private Uri uri;
        private XDocument document;

        public WebPackageRepository(Uri uri)
        {
            this.uri = uri;
        }


        public override int Version
        {
            // The first read of Version triggers the download.
            get { return GetVersion(EnsureDocument()); }
        }

        protected Uri Uri
        {
            get { return uri; }
        }

        public override AndroidPackageCollection GetPackages()
        {
            return GetPackages(EnsureDocument());
        }

        public IEnumerable<WebAndroidPackage> GetWebPackages()
        {
            return GetWebPackages(EnsureDocument());
        }

        /// <summary>
        /// Gets the names of packages which are to be removed.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetPackagesToBeRemoved()
        {
            return GetPackagesToBeRemoved(EnsureDocument());
        }

        protected static IEnumerable<string> GetPackagesToBeRemoved(XDocument doc)
        {
            // Each remove element contributes its name attribute, and the names are produced
            // lazily as the caller enumerates.
            foreach (XElement remove in doc.Root.Elements("remove"))
            {
                yield return remove.Attribute("name").Value;
            }
        }

        private XDocument EnsureDocument()
        {
            // The index is fetched once, so later changes on the server are not seen by this
            // instance.
            if (document == null)
            {
                // DTDs are refused, so a document that declares one fails to load.
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    IgnoreWhitespace = true
                };

                using (XmlReader reader = XmlReader.Create(uri.ToString(), settings))
                {
                    document = XDocument.Load(reader);
                }
            }

            return document;
        }
    }
}
