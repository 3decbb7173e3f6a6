/*
 * Turns an update XML document into packages: each product element becomes a WebAndroidPackage
 * built from its newest version element, and the root version attribute gives the repository
 * version.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Brirodor.MobileControl2
{
    public abstract class XmlRepository : PackageRepository
    {
        public abstract override AndroidPackageCollection GetPackages();

        public abstract int Version { get; }

        protected static AndroidPackageCollection GetPackages(XDocument doc)
        {
            List<AndroidPackage> list = new List<AndroidPackage>();

            // Every package is downloaded before the collection is returned, so the call blocks
            // until all icons and package files have been read.
            foreach (WebAndroidPackage package in GetWebPackages(doc))
            {
                package.Download();
                list.Add(package);
            }

            return new AndroidPackageCollection(list);
        }

        protected static IEnumerable<WebAndroidPackage> GetWebPackages(XDocument doc)
        {
            // Packages are built lazily, one per product as the caller enumerates.
            foreach (XElement node in doc.Root.Elements("product"))
            {
                string name = (string)node.Attribute("name");
                // The version with the highest code wins, so codes 3, 7 and 5 give 7, and a
                // product without any version element makes Last throw.
                XElement version = node
                    .Elements("version")
                    .OrderBy(e => (int)e.Attribute("code"))
                    .Last();
                int code = (int)version.Attribute("code");
                string versionName = (string)version.Attribute("name");
                string iconUrl = version
                    .Element("icon")
                    .Attribute("url")
                    .Value;
                string packageUrl = version
                    .Element("package")
                    .Attribute("url")
                    .Value;

                yield return new WebAndroidPackage(name, code, versionName,
                    packageUrl, iconUrl);
            }
        }

        protected static int GetVersion(XDocument doc)
        {
            return (int)doc.Root.Attribute("version");
        }
    }
}
