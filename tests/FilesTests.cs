/*
 * Points files.exe at a root folder inside a copy of the app and checks its listings. With no
 * argument it lists the root. A hex-encoded UTF-8 path as the argument lists that folder. Folders
 * link back to files.exe, and files link to convert.exe.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class FilesTests
    {
        [Fact]
        public void ListsRootDirAndAFolderGivenAsHex()
        {
            using var app = new App();
            var root = Path.Combine(app.Dir, "ルート");
            var sub = Directory.CreateDirectory(Path.Combine(root, "<あいう>")).FullName;
            var video = Path.Combine(root, "動画.mp4");
            File.WriteAllText(video, "");
            Directory.CreateDirectory(Path.Combine(sub, "下"));
            File.WriteAllText(Path.Combine(sub, "音.mp3"), "");
            var config = Path.Combine(app.Dir, "files.exe.config");
            // Replaces the configured root "/" with the test's own folder.
            File.WriteAllText(config, File.ReadAllText(config).Replace("<value>/</value>", "<value>" + root + "</value>"));

            var page = app.Cgi("files.exe");
            Assert.StartsWith("Content-Type:text/html;charset=shift_jis\n", page);
            Assert.Contains("<a href='files.exe?" + App.Hex(sub) + "'>", page);
            Assert.Contains("/img/dir.gif' alt='[D]' />&lt;あいう&gt;</a>", page);
            Assert.Contains("<a href='convert.exe?path=" + App.Hex(video) + "'>", page);
            Assert.Contains("/img/file.gif' alt='[F]' />動画.mp4</a>", page);

            page = app.Cgi("files.exe", arg: App.Hex(sub));
            Assert.Contains("<h1>" + root + "/&lt;あいう&gt;</h1>", page);
            Assert.Contains("<a href='files.exe?" + App.Hex(Path.Combine(sub, "下")) + "'>", page);
            Assert.Contains("<a href='convert.exe?path=" + App.Hex(Path.Combine(sub, "音.mp3")) + "'>", page);
            Assert.Contains("/>音.mp3</a>", page);

            // The copy's folder is the parent of the root and lies outside it, and the page is
            // expected to show the root instead.
            page = app.Cgi("files.exe", arg: App.Hex(app.Dir));
            Assert.Contains("<h1>" + root + "</h1>", page);
        }
    }
}
