/*
 * Runs FileManager inside a fresh temporary directory. One test takes a file through listing,
 * reading and deletion, and checks that missing paths give empty results or false instead of
 * throwing. The other builds a zip, copies it from a path and downloads it from a local HTTP
 * server into an update folder, then unpacks the copy.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Xunit;

namespace Integrate.SharedFunctions.Tests
{
    public class FileTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own temporary
        /// directory.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly FileManager _files = new FileManager(TestLog.New());

        [Fact]
        public void FilesAreListedReadAndDeleted()
        {
            var directory = Path.Combine(_folder, "Integrations");
            var path = Path.Combine(directory, "pms.json");

            // The first call finds no directory, creates it and returns an empty list.
            Assert.Empty(_files.GetDirectoryFilesOrCreateDirectory(directory));
            File.WriteAllText(path, "{ }");
            Assert.Equal(new[] { path }, _files.GetDirectoryFilesOrCreateDirectory(directory));
            Assert.Equal(new[] { path }, _files.GetDirectoryFiles(directory));
            Assert.Equal(new[] { directory }, _files.GetDirectories(_folder));
            Assert.True(_files.DoesFileExist(path));
            Assert.Equal("{ }", _files.GetFileContentAsString(path));
            Assert.NotEmpty(_files.GetExecutableFileVersion(typeof(Log).Assembly.Location));
            // The app name is the last segment of a backslash-separated path, and that holds even
            // where the platform separator is a slash.
            Assert.Equal("Integrate.Pms", _files.GetAppnameFromPath(@"C:\Mivabex\Integrate\bin\Integrate.Pms"));

            Assert.True(_files.DeleteFile(path));
            Assert.False(_files.DoesFileExist(path));
            Assert.Equal("", _files.GetFileContentAsString(path));
            Assert.Equal("", _files.GetExecutableFileVersion(path));
            Assert.True(_files.DeleteDirectory(directory));
            Assert.False(_files.DoesDirectoryExist(directory));
            Assert.False(_files.DeleteDirectory(directory));
            Assert.Empty(_files.GetDirectoryFiles(directory));
            Assert.Empty(_files.GetDirectories(directory));
        }

        [Fact]
        public async Task AZipIsCopiedOrDownloadedIntoTheUpdateFolderAndUnpacked()
        {
            var content = Path.Combine(_folder, "content");
            Directory.CreateDirectory(content);
            File.WriteAllText(Path.Combine(content, "Integrate.Pms.dll"), "new binary");
            var share = Path.Combine(_folder, @"share\IntegratePms.zip");
            ZipFile.CreateFromDirectory(content, share);
            var updates = Path.Combine(_folder, "Updates");
            using var server = new TestHttpServer(File.ReadAllBytes(share));

            // With false the zip is copied from a file path. The result is the zip's name without
            // its extension, and that name is used for both the copied zip and the unpack folder.
            var copied = await _files.DownloadFilesAsync(share, false, updates);
            _files.UnzipFiles(Path.Combine(updates, copied + ".zip"), Path.Combine(updates, copied));
            // With true the URL is fetched with GET, and the returned name comes from the last URL
            // segment.
            var downloaded = await _files.DownloadFilesAsync(server.Url + "files/IntegrateCloud.zip", true, updates);

            Assert.Equal(("IntegratePms", "IntegrateCloud"), (copied, downloaded));
            Assert.Equal("new binary", File.ReadAllText(Path.Combine(updates, "IntegratePms", "Integrate.Pms.dll")));
            Assert.Equal("GET", server.Method);
            Assert.Equal(File.ReadAllBytes(share), File.ReadAllBytes(Path.Combine(updates, "IntegrateCloud.zip")));
        }
    }
}
