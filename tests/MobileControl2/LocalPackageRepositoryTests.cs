/*
 * Exercises the folder-backed package repository in a fresh temporary directory for each test. It
 * covers adding memory and file packages, saving the repository version and reading everything
 * back through a new instance. It also checks that an existing package is kept unless the new one
 * has a higher version code, that removing and clearing delete products with their files, and that
 * file names leaving the folder are refused. xUnit builds a new class instance for each test, so
 * the constructor and Dispose give every test its own folder and delete it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Brirodor.MobileControl2;
using Xunit;

namespace Brirodor.Tests.MobileControl2
{
    public class LocalPackageRepositoryTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives a distinct name for each test instance, so tests do not share
        /// a folder.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "repo-" + Guid.NewGuid().ToString("N"));

        public LocalPackageRepositoryTests()
        {
            Directory.CreateDirectory(path);
        }

        public void Dispose()
        {
            Directory.Delete(path, true);
        }

        [Fact]
        public void AddedPackagesAreStoredAndReadBack()
        {
            var repository = new LocalPackageRepository(path);
            // The fifth argument becomes the icon, stored as app.png beside the package (checked
            // below), and the sixth becomes the package data.
            repository.Add(new MemoryAndroidPackage("app", 2, "2.0", "app.apk", new byte[] { 9 }, new byte[] { 1, 2 }));
            string apk = Path.Combine(path, "source", "tool.apk");
            Directory.CreateDirectory(Path.GetDirectoryName(apk));
            File.WriteAllBytes(apk, new byte[] { 3 });
            File.WriteAllBytes(apk + ".png", new byte[] { 8 });
            // The product name "tool" comes from the apk file name without its extension, and the
            // icon comes from the separate png path.
            repository.Add(new FileAndroidPackage(apk, 1, "1.0", apk + ".png"));
            repository.SetVersion(4);

            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(Path.Combine(path, "app.png")));
            // A second instance over the same folder shows the data was saved to disk and not only
            // held in memory.
            var reloaded = new LocalPackageRepository(path);
            Assert.Equal(4, reloaded.Version);
            Assert.Equal(2, reloaded.GetPackageVersion("app"));
            // An unknown product name reports version -1 rather than throwing.
            Assert.Equal(-1, reloaded.GetPackageVersion("missing"));

            AndroidPackage[] packages = reloaded.GetPackages().ToArray();
            Assert.Equal(new[] { "app", "tool" }, packages.Select(p => p.Name));
            Assert.Equal("2.0", packages[0].VersionName);
            Assert.Equal("app.apk", packages[0].FileName);
            Assert.Equal(new byte[] { 1, 2 }, Read(packages[0].GetData()));
            Assert.Equal(new byte[] { 8 }, Read(packages[1].GetIcon()));
        }

        [Fact]
        public void PackageNotNewerThanTheStoredOneIsLeftAsItIs()
        {
            var repository = new LocalPackageRepository(path);
            repository.Add(new MemoryAndroidPackage("app", 2, "2.0", "app.apk", new byte[] { 9 }, new byte[] { 2 }));

            // The same code 2 with other data and another name is ignored, and so is the lower
            // code 1. The file keeps byte 2 and the name stays "2.0". Only code 3, being higher,
            // replaces the file and the recorded version.
            repository.Add(new MemoryAndroidPackage("app", 2, "2.0b", "app.apk", new byte[] { 9 }, new byte[] { 3 }));
            repository.Add(new MemoryAndroidPackage("app", 1, "1.0", "app.apk", new byte[] { 9 }, new byte[] { 1 }));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(path, "app.apk")));
            Assert.Equal("2.0", repository.GetPackages().Single().VersionName);

            repository.Add(new MemoryAndroidPackage("app", 3, "3.0", "app.apk", new byte[] { 9 }, new byte[] { 4 }));
            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(path, "app.apk")));
            Assert.Equal(3, repository.GetPackageVersion("app"));
        }

        [Fact]
        public void RemoveAndClearDeleteProductsAndTheirFiles()
        {
            var repository = new LocalPackageRepository(path);
            repository.Add(new MemoryAndroidPackage("a", 1, "1", "a.apk", new byte[] { 1 }, new byte[] { 1 }));
            repository.Add(new MemoryAndroidPackage("b", 1, "1", "b.apk", new byte[] { 1 }, new byte[] { 1 }));
            repository.Add(new MemoryAndroidPackage("c", 1, "1", "c.apk", new byte[] { 1 }, new byte[] { 1 }));

            repository.Remove("a");
            // Removing a name that was never added raises no exception.
            repository.Remove("missing");
            Assert.False(File.Exists(Path.Combine(path, "a.apk")));
            Assert.False(File.Exists(Path.Combine(path, "a.png")));
            Assert.Equal(new[] { "b", "c" }, new LocalPackageRepository(path).GetPackages().Select(p => p.Name));

            repository.Clear();
            Assert.Empty(new LocalPackageRepository(path).GetPackages());
            // Clear deletes every package and icon file and leaves update.xml as the only file in
            // the folder.
            Assert.Equal(new[] { "update.xml" }, Directory.GetFiles(path).Select(Path.GetFileName));
        }

        [Theory]
        [InlineData("../outside.apk")]
        [InlineData("sub/inside.apk")]
        public void PackageFileNameOutsideTheFolderIsRefused(string fileName)
        {
            var repository = new LocalPackageRepository(path);

            // Both a parent-relative name and a subfolder name throw InvalidDataException, and the
            // failed Add leaves no version recorded for the product.
            Assert.Throws<InvalidDataException>(() => repository.Add(
                new MemoryAndroidPackage("evil", 1, "1", fileName, new byte[] { 1 }, new byte[] { 1 })));
            Assert.Equal(-1, repository.GetPackageVersion("evil"));
        }

        /// <summary>
        /// Takes ownership of the stream and disposes it, so callers pass GetData or GetIcon
        /// results straight in. WebRepositoryTests uses it too.
        /// </summary>
        internal static byte[] Read(Stream stream)
        {
            using (stream)
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
