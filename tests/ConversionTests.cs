/*
 * Builds a real video with ffmpeg in each copy of the app, then drives convert.exe to start, watch
 * and cancel a background conversion. Video writes a Japanese-named mkv from lavfi test sources.
 * Running treats the mutex file under temp as the sign that a conversion is going on. WaitFor
 * polls such a condition. Each test waits for the mutex to appear before waiting for it to go,
 * because a check for its absence alone could pass before the background job has started.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ConversionTests
    {
        static string Video(App app, int rate, int seconds, string filter = "")
        {
            var video = Path.Combine(app.Dir, "テスト動画.mkv");
            var source = "testsrc=size=176x144:rate=" + rate + ":duration=" + seconds + filter;
            App.Exec("ffmpeg", "-v", "error", "-f", "lavfi", "-i", source, "-f", "lavfi", "-i", "sine=duration=" + seconds,
                "-c:v", "mpeg4", "-q:v", "2", "-c:a", "pcm_s16le", video);
            return video;
        }

        static void WaitFor(Func<bool> done)
        {
            // Polls every 50 ms and fails the test after 120 seconds if the condition never turns
            // true.
            var end = DateTime.Now.AddSeconds(120);
            while (!done()) { Assert.True(DateTime.Now < end, "timed out"); Thread.Sleep(50); }
        }

        static bool Running(App app) => File.Exists(Path.Combine(app.Dir, "temp", "convert.mutex"));

        [Fact]
        public void ConvertRunsConvertbgInTheBackgroundIntoSegments()
        {
            using var app = new App();
            // The string after the duration is appended to the testsrc source, so it becomes part
            // of that lavfi filter chain.
            var video = Video(app, 15, 15, ",noise=alls=40:allf=t");
            var path = "path=" + App.Hex(video);
            var page = app.Cgi("convert.exe", path + "&aandv=0&ab=64&vb=1000&fps=15" + ConvertTests.Button("変換(6)"));
            Assert.Contains("変換を開始しました。<br />テスト動画.mkv", page);
            WaitFor(() => Running(app));
            WaitFor(() => !Running(app));

            // The folder name follows vb-ab-fps from the query, so vb=1000, ab=64 and fps=15 give
            // "1000-64-15".
            var dir = Path.Combine(app.Dir, "data", ConvertTests.Key(video) + ".converted", "1000-64-15");
            Assert.Equal(new[] { "001.3g2", "002.3g2" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName));
            // A plain request without a button lists the finished segments as links.
            page = app.Cgi("convert.exe", path);
            foreach (var segment in Directory.GetFiles(dir))
            {
                // Decoding each segment into the null muxer makes Exec throw if ffmpeg cannot read
                // it.
                App.Exec("ffmpeg", "-v", "error", "-i", segment, "-f", "null", "-");
                Assert.Contains("/1000-64-15/" + Path.GetFileName(segment) + "'>" + Path.GetFileNameWithoutExtension(segment) + "</a>", page);
            }

            var log = Path.Combine(app.Dir, "temp", "common.log");
            // Deleting the log first means the wait below can only end once a new run has written
            // it again.
            File.Delete(log);
            app.Cgi("convert.exe", path + "&aandv=0&ab=64&vb=1000&fps=0" + ConvertTests.Button("変換(6)"));
            WaitFor(() => File.Exists(log) && !Running(app));
        }

        [Fact]
        public void StatusWhileConvertingAndCancel()
        {
            using var app = new App();
            // 600 seconds is the 00:10:00 total that the status line must show.
            var path = "path=" + App.Hex(Video(app, 5, 600));
            app.Cgi("convert.exe", path + "&aandv=0&ab=40&vb=64&fps=15" + ConvertTests.Button("変換(6)"));
            var log = Path.Combine(app.Dir, "temp", "common.log");
            // Waits until the log ends with a complete "frame=" line, so there is progress for the
            // page to parse.
            WaitFor(() => File.Exists(log) && Regex.IsMatch(File.ReadAllText(log), "frame=.*\n$"));

            var page = app.Cgi("convert.exe", path);
            Assert.Matches(@"<p>\d+\.\d\d %\[#*(&nbsp;)+\]<br />\d\d:\d\d:\d\d(\.\d+)?/00:10:00\( +\d+kb\)</p>", page);
            app.Cgi("convert.exe", path + "&aandv=0&ab=0&vb=0&fps=0" + ConvertTests.Button("中止(#)"));
            WaitFor(() => !Running(app));
            // pgrep exits nonzero when nothing matches, so Exec throwing proves that no process
            // with the copy's folder in its command line is left.
            Thread.Sleep(500);
            Assert.Throws<Exception>(() => App.Exec("pgrep", "-f", app.Dir + "/"));
            Assert.Contains("現在変換中のﾌｧｲﾙはありません。", app.Cgi("convert.exe", path));
        }

        [Fact]
        public void StatusShowsALineItCannotReadAsItIs()
        {
            using var app = new App();
            // Fakes a running job: an empty mutex plus a log whose last line does not start with
            // "frame=".
            var temp = Directory.CreateDirectory(Path.Combine(app.Dir, "temp")).FullName;
            File.WriteAllText(Path.Combine(temp, "convert.mutex"), "");
            File.WriteAllText(Path.Combine(temp, "common.log"), "frame=    1\na line of its own\n");
            var page = app.Cgi("convert.exe", "path=" + App.Hex(Path.Combine(app.Dir, "datadir.conf")));
            Assert.Contains("<p>解析できないので自分で見てください。<br />a line of its own</p>", page);
            Assert.Contains("value='中止(#)' accesskey='#'", page);
        }
    }
}
