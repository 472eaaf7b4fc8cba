using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using Xunit;

namespace Tests
{
    public class ConvertTests
    {
        /// <summary>
        /// Hashes the path's Shift_JIS bytes with SHA-512 and gives 128 uppercase hex digits. The
        /// tests use it as the name of the copy under data and as the prefix of the ".converted"
        /// folder.
        /// </summary>
        public static string Key(string path) => Convert.ToHexString(SHA512.HashData(App.Sjis.GetBytes(path)));

        /// <summary>
        /// Percent-encodes the button label from its Shift_JIS bytes, so the label arrives in the
        /// same encoding the pages are read in.
        /// </summary>
        public static string Button(string value) => "&btn=" + HttpUtility.UrlEncode(value, App.Sjis);

        static string Video(App app)
        {
            // The space and angle brackets in the name check that the page escapes them, as in the
            // title "&lt;テスト&gt;".
            var video = Path.Combine(app.Dir, "動画 <テスト>.mp4");
            File.WriteAllText(video, "video");
            return video;
        }

        [Fact]
        public void VideoPageCopiesTheFileAndShowsTheDefaults()
        {
            using var app = new App();
            var video = Video(app);
            var page = app.Cgi("convert.exe", "path=" + App.Hex(video));
            Assert.Contains("<title>動画 &lt;テスト&gt;.mp4</title>", page);
            // Viewing the page must copy the file's bytes to data under its key.
            Assert.Equal("video", File.ReadAllText(Path.Combine(app.Dir, "data", Key(video))));
            Assert.Contains("現在変換中のﾌｧｲﾙはありません。", page);
            Assert.Contains("この動画はまだ変換されていません。", page);
            // These are the defaults the page is expected to show with nothing saved: aandv 0, ab
            // 40, vb 64, fps 15.
            Assert.Contains("value='0' checked='checked' />0 (True)", page);
            Assert.Contains("name='ab' value='40'", page);
            Assert.Contains("name='vb' value='64'", page);
            Assert.Contains("name='fps' value='15'", page);
            Assert.Contains("value='変換(6)' accesskey='6' />(True)", page);
        }

        [Fact]
        public void NoPathOrOneOutsideRootDirGivesError400()
        {
            using var app = new App();
            var page = app.Cgi("convert.exe");
            Assert.Contains("<title>Error 400</title>", page);
            Assert.Contains("ファイルが指定されてないみたいです。", page);

            var config = Path.Combine(app.Dir, "convert.exe.config");
            // Moving the root from "/" to the copy's data folder puts datadir.conf outside it, so
            // that request must be refused with no copy made.
            File.WriteAllText(config, File.ReadAllText(config).Replace("<value>/</value>", "<value>" + app.Dir + "/data</value>"));
            page = app.Cgi("convert.exe", "path=" + App.Hex(Path.Combine(app.Dir, "datadir.conf")));
            Assert.Contains("<title>Error 400</title>", page);
            Assert.False(Directory.Exists(Path.Combine(app.Dir, "data", Key(Path.Combine(app.Dir, "datadir.conf")))));
        }

        [Fact]
        public void SaveKeepsTheDefaultsForTheNextPage()
        {
            using var app = new App();
            var path = "path=" + App.Hex(Video(app));
            // The save button stores these values, and a later request without a button must show
            // them as its defaults.
            app.Cgi("convert.exe", path + "&aandv=2&ab=32&vb=128&fps=10" + Button("保存(4)"));
            var page = app.Cgi("convert.exe", path);
            Assert.Contains("value='2' />2 (True)", page);
            Assert.Contains("name='ab' value='32'", page);
            Assert.Contains("name='vb' value='128'", page);
            Assert.Contains("name='fps' value='10'", page);
        }

        [Fact]
        public async Task ConvertedSegmentsDownloadThroughTheWebServer()
        {
            using var app = new App();
            var video = Video(app);
            // Stands in for converter output under a vb-ab-fps folder. The 11 bytes of "segment
            // one" show up as "(11bytes)".
            var segments = Directory.CreateDirectory(Path.Combine(app.Dir, "data", Key(video) + ".converted", "64-40-15")).FullName;
            File.WriteAllText(Path.Combine(segments, "001.3g2"), "segment one");
            // Binding to port 0 lets the system pick a free port, which is released again for the
            // web server to take.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The second line is the URL base that the page joins with the key, the setting folder
            // and the segment name to build the link.
            File.WriteAllText(Path.Combine(app.Dir, "datadir.conf"), "data\nhttp://127.0.0.1:" + port + "/data\n");

            var page = app.Cgi("convert.exe", "path=" + App.Hex(video));
            var url = "http://127.0.0.1:" + port + "/data/" + Key(video) + ".converted/64-40-15/001.3g2";
            Assert.Contains("<h4>64-40-15</h4>", page);
            Assert.Contains("<a href='" + url + "'>001</a> (11bytes) 動画 &lt;テスト&gt;.mp4", page);

            // mini_httpd stays in the foreground, serves the copy, runs every .exe as CGI and runs
            // as the current user.
            using var server = Process.Start("mini_httpd", new[] { "-D", "-h", "127.0.0.1", "-p", port.ToString(), "-d", app.Dir, "-c", "**.exe", "-u", Environment.UserName });
            try
            {
                using var http = new HttpClient();
                for (var i = 0; ; i++)
                {
                    try { Assert.Equal("segment one", await http.GetStringAsync(url)); break; }
                    catch (HttpRequestException) when (i < 50) { await Task.Delay(100); }
                }
            }
            finally { server.Kill(); }
        }
    }
}
