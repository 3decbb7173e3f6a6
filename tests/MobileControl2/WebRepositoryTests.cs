/*
 * Tests the repository that reads an update.xml served over HTTP, and MirrorRepository, which
 * combines it with a local folder repository. Each test gets its own TestWebServer and temporary
 * folder. Publish puts the XML on the server and returns a web repository pointed at it. Version
 * serves a package and its icon and returns the matching version element.
 */
using System;
using System.IO;
using System.Linq;
using Brirodor.MobileControl2;
using Xunit;

namespace Brirodor.Tests.MobileControl2
{
    public class WebRepositoryTests : IDisposable
    {
        private readonly TestWebServer server = new TestWebServer();
        private readonly string path = Path.Combine(Path.GetTempPath(), "repo-" + Guid.NewGuid().ToString("N"));

        public WebRepositoryTests()
        {
            Directory.CreateDirectory(path);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Serves one version of a product: its package holds the version code as its one byte.
        /// </summary>
        private string Version(string name, int code)
        {
            // For "app" and code 10, this serves app10.apk holding the single byte 10 plus
            // app10.apk.png. The element carries the version name "v10" and URLs under BaseUri.
            string file = name + code + ".apk";
            server.Files[file] = new[] { (byte)code };
            server.Files[file + ".png"] = new byte[] { 7 };
            return string.Format("<version code=\"{0}\" name=\"v{0}\"><icon url=\"{1}{2}.png\"/><package url=\"{1}{2}\"/></version>",
                code, server.BaseUri, file);
        }

        private WebPackageRepository Publish(int version, string body)
        {
            server.Add("update.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<update version=\"" + version + "\">\n  " + body + "\n</update>");
            return new WebPackageRepository(new Uri(server.BaseUri + "update.xml"));
        }

        [Fact]
        public void WebRepositoryReadsTheServedUpdateXml()
        {
            // Product app lists codes 3, 10 and 2 out of order. The repository yields code 10, the
            // middle entry, so the highest code is chosen rather than the first or the last.
            WebPackageRepository web = Publish(3,
                "<product name=\"app\">" + Version("app", 3) + Version("app", 10) + Version("app", 2) + "</product>" +
                "<product name=\"tool\">" + Version("tool", 1) + "</product>" +
                "<remove name=\"old\"/><remove name=\"older\"/>");

            Assert.Equal(3, web.Version);
            AndroidPackage[] packages = web.GetPackages().ToArray();
            Assert.Equal(new[] { "app", "tool" }, packages.Select(p => p.Name));
            Assert.Equal(10, packages[0].VersionCode);
            Assert.Equal("v10", packages[0].VersionName);
            // FileName is the last segment of the package URL.
            Assert.Equal("app10.apk", packages[0].FileName);
            Assert.Equal(new byte[] { 10 }, LocalPackageRepositoryTests.Read(packages[0].GetData()));
            // The remove elements give the names to delete, in the order the document lists them.
            Assert.Equal(new[] { "old", "older" }, web.GetPackagesToBeRemoved());
        }

        [Fact]
        public void MirrorTakesANewerWebRepositoryIntoTheLocalOne()
        {
            var local = new LocalPackageRepository(path);
            local.Add(new MemoryAndroidPackage("old", 1, "1", "old.apk", new byte[] { 1 }, new byte[] { 1 }));
            local.Add(new MemoryAndroidPackage("app", 1, "v1", "app1.apk", new byte[] { 1 }, new byte[] { 1 }));
            local.Add(new MemoryAndroidPackage("same", 5, "v5", "same5.apk", new byte[] { 1 }, new byte[] { 55 }));
            local.SetVersion(1);
            WebPackageRepository web = Publish(2,
                "<product name=\"app\">" + Version("app", 2) + "</product>" +
                "<product name=\"same\">" + Version("same", 5) + "</product>" +
                "<product name=\"new\">" + Version("new", 1) + "</product>" +
                "<remove name=\"old\"/>");

            // Expected result: app moves from code 1 to code 2. Same keeps its local data 55
            // because the web offers an equal code. New is added, old is deleted because the web
            // lists it under remove, and the local version becomes the web's 2.
            AndroidPackage[] packages = new MirrorRepository(web, local).GetPackages().ToArray();

            Assert.Equal(new[] { "app", "same", "new" }, packages.Select(p => p.Name));
            Assert.Equal(new byte[] { 2 }, LocalPackageRepositoryTests.Read(packages[0].GetData()));
            Assert.Equal(new byte[] { 55 }, LocalPackageRepositoryTests.Read(packages[1].GetData()));
            Assert.False(File.Exists(Path.Combine(path, "old.apk")));
            Assert.True(File.Exists(Path.Combine(path, "new1.apk")));
            Assert.Equal(2, new LocalPackageRepository(path).Version);
        }

        [Fact]
        public void MirrorKeepsTheLocalRepositoryWhenTheWebIsUnreachable()
        {
            var local = new LocalPackageRepository(path);
            local.Add(new MemoryAndroidPackage("app", 1, "v1", "app1.apk", new byte[] { 1 }, new byte[] { 1 }));
            local.SetVersion(1);
            var web = new WebPackageRepository(new Uri(server.BaseUri + "update.xml"));
            // Closing the server before GetPackages makes the download fail. The mirror then
            // returns the local packages and leaves the local version at 1.
            server.Dispose();

            AndroidPackage package = new MirrorRepository(web, local).GetPackages().Single();

            Assert.Equal("app", package.Name);
            Assert.Equal(new byte[] { 1 }, LocalPackageRepositoryTests.Read(package.GetData()));
            Assert.Equal(1, new LocalPackageRepository(path).Version);
        }
    }
}
