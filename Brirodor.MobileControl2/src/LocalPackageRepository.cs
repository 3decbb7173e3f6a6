/*
 * Keeps a folder of package files plus an update.xml index, which the constructor loads once and
 * holds in memory as an XDocument. Each product element holds one version element whose icon and
 * package children point by file URL at files in the folder. Add, Remove, Clear and SetVersion
 * change the in-memory document and then rewrite update.xml through Save, while GetPackages and
 * Version read the cached document. MirrorRepository compares the root version attribute with the
 * web index to decide whether the folder must be synchronized.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brirodor.MobileControl2
{
    /// <summary>
    /// Package repository stored in the local filesystem.
    /// </summary>
    public class LocalPackageRepository : XmlRepository
    {
        private string path;
        private string xmlFileName;
        private XDocument document;

        public LocalPackageRepository(string path)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            this.path = path;
            xmlFileName = Path.Combine(path, "update.xml");

            if (File.Exists(xmlFileName))
            {
                document = XDocument.Load(xmlFileName);
            }
            else
            {
                // A fresh document has root version 0 and no products, and it is only written to
                // disk on the first Save.
                document = CreateEmptyDocument(xmlFileName);
            }
        }

        /// <summary>
        /// Gets package list.
        /// </summary>
        /// <returns></returns>
        public override AndroidPackageCollection GetPackages()
        {
            // The shared helper calls Download on every entry, so each stored file URL is read
            // into memory before the collection is returned.
            return GetPackages(document);
        }

        /// <summary>
        /// The current version.
        /// </summary>
        /// <value>The version.</value>
        public override int Version
        {
            get { return GetVersion(document); }
        }

        /// <summary>
        /// Adds the specified package.
        /// </summary>
        /// <param name="androidPackage">Package to add.</param>
        public void Add(AndroidPackage androidPackage)
        {
            // This runs before any file or index change, so a FileName such as "..\x.apk" or
            // "sub\x.apk" aborts the add with nothing written.
            EnsureInRepositoryFolder(Path.Combine(path, androidPackage.FileName));

            XElement node = GetProductNode(androidPackage.Name);

            if (node != null)
            {
                // check the version
                int code = (int)node
                    .Element("version")
                    .Attribute("code");

                // Equal codes count as not newer: an index holding code 5 ignores another package
                // with code 5.
                if (code >= androidPackage.VersionCode)
                {
                    // existing version is newer, don't replace it
                    return;
                }
            }
            else
            {
                // A new product gets empty icon and package elements so the lines below can fill
                // both url attributes the same way for new and existing products.
                node = new XElement("product",
                    new XAttribute("name", androidPackage.Name),
                    new XElement("version",
                        new XElement("icon"),
                        new XElement("package")
                    )
                );

                document.Root.Add(node);
            }

            // version node
            XElement versionNode = node.Element("version");
            versionNode.SetAttributeValue("code", androidPackage.VersionCode);
            versionNode.SetAttributeValue("name", androidPackage.VersionName);

            // save package data and icon and update version node
            string packagePath = Path.Combine(path, androidPackage.FileName);
            // SaveToFile disposes the package stream and overwrites an existing file of the same
            // name.
            SaveToFile(androidPackage.GetData(), packagePath);

            // The icon sits beside the package with a png extension, so app.apk gives app.png.
            string iconPath = Path.ChangeExtension(packagePath, "png");
            SaveToFile(androidPackage.GetIcon(), iconPath);

            XElement iconNode = versionNode.Element("icon");
            // The URL is stored as a file URI so RemoveProduct can turn it back into a path
            // through LocalPath.
            iconNode.SetAttributeValue("url", new Uri(iconPath).ToString());

            XElement packageNode = versionNode.Element("package");
            packageNode.SetAttributeValue("url", new Uri(packagePath).ToString());

            Save();
        }

        public int GetPackageVersion(string packageName)
        {
            XElement node = GetProductNode(packageName);

            if (node == null)
            {
                // An unknown product gives -1, so any package with a non-negative version code
                // counts as newer.
                return -1;
            }

            return (int)node
                .Element("version")
                .Attribute("code");
        }

        public void Remove(string packageName)
        {
            XElement node = GetProductNode(packageName);

            // Unknown names are ignored and the index is not rewritten.
            if (node != null)
            {
                RemoveProduct(node);
                Save();
            }
        }

        public void Clear()
        {
            // The nodes are copied to an array first because RemoveProduct detaches each node from
            // the root while the loop runs.
            XElement[] nodes = document.Root.Elements("product").ToArray();

            foreach (XElement node in nodes)
            {
                RemoveProduct(node);
            }

            Save();
        }

        /// <summary>
        /// Sets the version.
        /// </summary>
        /// <param name="version">The version.</param>
        public void SetVersion(int version)
        {
            document.Root.SetAttributeValue("version", version);
            Save();
        }

        private void EnsureInRepositoryFolder(string filePath)
        {
            string basePath = Path.GetFullPath(path);
            // The trailing separator keeps a sibling folder such as C:\repo2 from matching the
            // prefix C:\repo.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(filePath);
            // With base C:\repo\, the path C:\repo\a.apk passes. C:\a.apk fails the prefix test,
            // C:\repo\sub\a.apk fails the separator test, and C:\repo\ itself fails the length
            // test. The prefix comparison ignores case.
            if (fullPath.Length <= basePath.Length
                || !fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                || fullPath.IndexOf(Path.DirectorySeparatorChar, basePath.Length) >= 0)
            {
                throw new InvalidDataException("Package file name does not denote a file in the repository folder.");
            }
        }

        private static void SaveToFile(Stream data, string fileName)
        {
            using (data)
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                data.CopyTo(stream);
            }
        }

        private static Uri DocumentUri(string path)
        {
            string xmlPath = Path.Combine(path, "update.xml");
            return new Uri(xmlPath);
        }

        private static XDocument CreateEmptyDocument(string fileName)
        {
            XDeclaration declaration = new XDeclaration("1.0", "utf-8", "yes");
            XElement root = new XElement("update",
                new XAttribute("version", 0)
            );

            return new XDocument(declaration, root);
        }

        private XElement GetProductNode(string name)
        {
            // Returns the first product whose name matches exactly and case-sensitively, or null
            // when none does.
            return document
                .Root
                .Elements("product")
                .Where(x => x.Attribute("name").Value == name)
                .FirstOrDefault();
        }

        private static void RemoveProduct(XElement node)
        {
            XElement version = node.Element("version");

            Uri icon = new Uri(version
                .Element("icon")
                .Attribute("url")
                .Value);
            Uri package = new Uri(version
                .Element("package")
                .Attribute("url")
                .Value);

            // delete files
            File.Delete(icon.LocalPath);
            // The files are deleted before the node is removed, and the caller saves the index
            // afterwards.
            File.Delete(package.LocalPath);

            // delete node
            node.Remove();
        }

        private void Save()
        {
            // FileMode.Create replaces the whole index, and UTF8Encoding(false) writes it without
            // a byte order mark.
            using (var stream = new FileStream(xmlFileName, FileMode.Create))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                document.Save(writer);
            }
        }
    }
}
