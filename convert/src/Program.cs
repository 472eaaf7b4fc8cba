/*
 * Serves a CGI page, encoded in Shift_JIS, for one video file named by the query's path value. It
 * copies the file once into a cache named by a hash of its path, then acts on a submitted button:
 * start a background conversion, save the form defaults, or run a stop script. It then reports
 * progress by matching the converter log's last line and the length log, lists each converted
 * output folder with download links, and renders the conversion form from the saved settings.
 * Whether a mutex file exists is the only running check, and it gates both starting and the form.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using CommonLib;

namespace convert
{
	class Program
	{
		private static SHA512Managed sha = new SHA512Managed();
		private static Encoding sjis = Encoding.GetEncoding (932);// shiftjis
		private static Encoding enc = Encoding.UTF8;

		/// <summary>
		/// Fixed-width groups expect space-padded numbers, e.g. size as exactly eight characters,
		/// so a value outside that width fails the match.
		/// </summary>
		private static Regex logregex = new Regex("frame=(?<frame>[ \\d]{5}) fps=(?<fps>[ \\d]{3}) q=(?<q>\\d\\d\\.\\d) size=(?<size>[ \\d]{8})kB time=(?<time>\\d+\\.\\d) bitrate=(?<bitrate>[ \\d]{4}\\.\\d)kbits/s");
		/// <summary>
		/// Fallback for lines carrying only size, time and bitrate; its bitrate field is one digit
		/// wider.
		/// </summary>
		private static Regex logrege2 = new Regex("size=(?<size>[ \\d]{8})kB time=(?<time>\\d+\\.\\d) bitrate=(?<bitrate>[ \\d]{5}\\.\\d)kbits/s");
		
		static void Main()
		{
			Console.OutputEncoding = sjis;
			var start = false;
			// The query is split as Shift_JIS, but the path value is decoded again below with
			// UTF-8.
			var q = HttpUtility.ParseQueryString (Environment.GetEnvironmentVariable("QUERY_STRING") ?? "", sjis);
			string path = null;
			if (q.Get("path") != null) {
				path = decode (q["path"]);
				// The path must lie under ROOTDIR before anything copies or hashes it.
				if (!PathConf.IsUnder(path, Properties.Settings.Default.ROOTDIR)) {
					DieError400();
					return;
				}
			} else {
				DieError400();
				return;
			}
			
			// WriteLine adds a second newline, giving the blank line that ends the CGI headers.
			Console.WriteLine ("Content-Type:text/html;charset=shift_jis\n");
			Console.WriteLine(Properties.Resources.Header, HttpUtility.HtmlEncode(Path.GetFileName(path)), HttpUtility.HtmlEncode(q["path"]), DateTime.Now.Ticks);
			
			// The hex SHA-512 of the path's Shift_JIS bytes names both the cached copy and its
			// ".converted" folder, so the same path always maps to the same entries.
			var key = BitConverter.ToString(sha.ComputeHash(sjis.GetBytes(path))).Replace("-", "");
			var file = Path.GetFileName(path);
			var input = Path.Combine (PathConf.cdir, key);
			var tmplog = Path.Combine (PathConf.tdir, "tmp.log");
			var convdir = Path.Combine (PathConf.cdir, key + ".converted");

			var setting = Properties.Settings.Default;

			// 最初のページ表示
			if (!File.Exists(input)) {
				// Copied only on the first visit for this path; later requests reuse the cached
				// copy.
				File.Copy(path, input);
			}

			if (q.Get("btn") != null) {
				// All four values are parsed before the button is checked, so each button's
				// request must carry them.
				var aandv = int.Parse (q["aandv"]);
				var ab = uint.Parse (q["ab"]);
				var vb = uint.Parse (q["vb"]);
				var fps = uint.Parse (q["fps"]);
				
				if (q["btn"] == "変換(6)" && !IsRunning()) {
					// create folder
					var outdir = Path.Combine (convdir, string.Format ("{0}-{1}-{2}", vb, ab, fps));
					if (!Directory.Exists(outdir)) Directory.CreateDirectory (outdir);

					// conv param to xml
					var para = new CommonLib.ConvParam ((int)vb, (int)ab, (int)fps, input, outdir, file);
					// OpenWrite does not truncate, so deleting first keeps no bytes from a longer
					// earlier file.
					File.Delete (PathConf.param);
					using (var stream = File.OpenWrite (PathConf.param)) {
						new XmlSerializer(typeof(CommonLib.ConvParam)).Serialize (stream, para);
					}
					
					// execute convertbg
					Process.Start(Path.Combine(PathConf.adir, "convertbg"));
					start = true;
				} else if (q["btn"] == "保存(4)") {
					setting.ab = ab;
					setting.vb = vb;
					setting.fps = fps;
					setting.aandv = aandv;
					setting.Save();
				} else if (q["btn"] == "中止(#)") {
					Process.Start (Path.Combine (PathConf.adir, "bin/Stop.bat"));
				}
			}
			
			// currently convert process
			Console.WriteLine ("<hr /><a href='#status' id='#status' accesskey='1'>#</a><h3>変換状況</h3>");

			if (IsRunning()) {
				// Reads a copy of the log rather than the live file.
				File.Copy (PathConf.commonlog, tmplog, true);
				var lines = File.ReadAllLines (tmplog);
				string lastline = lines[lines.Length-1];
				
				var match = logregex.Match (lastline);
				var match2 = logrege2.Match (lastline);
				
				if (match.Success) {
					// First line is the total length; an optional second line is the length
					// already converted.
					lines = File.ReadAllLines (PathConf.clengthlog);
					var length = TimeSpan.Parse (lines[0]);
					var prevlength = (lines.Length == 2) ? TimeSpan.Parse(lines[1]) : new TimeSpan ();
					// The cast binds before the multiply, so "12.7" becomes 12 whole seconds.
					var convlength = new TimeSpan((long)double.Parse(match.Groups["time"].Value) * TimeSpan.TicksPerSecond);

					// E.g. total 100 s, previous 20 s, current 30 s gives 0.5, shown as a
					// percentage with a half-filled bar.
					var parcent = (double)(convlength.Ticks + prevlength.Ticks) / length.Ticks;
					var size = match.Groups["size"].Value;
					
					Console.WriteLine("<p>{4}</p><p>{0:P}[{5}]<br />{1}/{2}({3}kb)</p>", parcent, convlength+prevlength, length, size, HttpUtility.HtmlEncode(file), CreateBar(parcent));
				}
				else if (match2.Success) {
					lines = File.ReadAllLines (PathConf.clengthlog);
					var length = TimeSpan.Parse (lines[0]);
					var prevlength = (lines.Length == 2) ? TimeSpan.Parse(lines[1]) : new TimeSpan ();
					var convlength = new TimeSpan((long)double.Parse(match2.Groups["time"].Value) * TimeSpan.TicksPerSecond);

					var parcent = (double)(convlength.Ticks + prevlength.Ticks) / length.Ticks;
					var size = match2.Groups["size"].Value;
					Console.WriteLine("<p>{4}</p><p>{0:P}<br />{1}/{2}({3}kb)</p>", parcent, convlength+prevlength, length, size, HttpUtility.HtmlEncode(file));
				} else {
					Console.WriteLine ("<p>解析できないので自分で見てください。<br />{0}</p>", lastline);
				}
				Console.WriteLine(Properties.Resources.CancelForm, HttpUtility.HtmlEncode(q[0]));
			} else {
				if (start) {
					Console.WriteLine ("<p>変換を開始しました。<br />{0}</p>", HttpUtility.HtmlEncode(file));
				} else {
					Console.WriteLine ("<p>現在変換中のﾌｧｲﾙはありません。</p>");
				}
			}
			
			// converted
			Console.WriteLine ("<hr /><a href='#conved' id='#conved' accesskey='2'>#</a><h3>変換済みﾌｧｲﾙ</h3>");
			
			if(Directory.Exists(convdir)){
				// exist
				var dirs = Directory.GetDirectories (convdir);
				
				foreach(var dir in dirs) {
					Console.WriteLine ("<h4>{0}</h4>",Path.GetFileName(dir));
					
					var files = Directory.GetFiles (dir);
					
					foreach(var f in files) {
						// The link mirrors the on-disk layout: base URL, key.converted, settings
						// folder, file name.
						Console.WriteLine (Properties.Resources.Download,
						                   string.Format("{0}/{1}.converted/{2}/{3}", PathConf.curl, key, Path.GetFileName(dir), Path.GetFileName(f)),
						                   Path.GetFileNameWithoutExtension(f),
						                   new FileInfo(f).Length,
						                   HttpUtility.HtmlEncode(file)
						                  );
					}
				}
			} else {
				// none
				Console.WriteLine("<p>この動画はまだ変換されていません。</p>");
			}

			Console.WriteLine ("<hr /><a href='#convform' id='#convform' accesskey='3'>#</a><h3>変換設定</h3>");
			// aandv becomes three True/False strings, one per choice 0, 1 and 2.
			Console.WriteLine (Properties.Resources.ConvertForm,
			                   HttpUtility.HtmlEncode(q["path"]),
			                   (setting.aandv == 0).ToString(),
			                   (setting.aandv == 1).ToString(),
			                   (setting.aandv == 2).ToString(),
			                   setting.ab.ToString(),
			                   setting.vb.ToString(),
			                   setting.fps.ToString(),
			                   !IsRunning()
			                  );
			
			Console.WriteLine (Properties.Resources.Footer);
		}

		private static bool IsRunning()
		{
			return File.Exists (PathConf.mutex);
		}

		private static void DieError400()
		{
			// Writes only a content type and message; callers return right after.
			Console.WriteLine ("Content-Type:text/html;charset=shift_jis\n");
			Console.WriteLine ("<html><head><title>Error 400</title></head><body><p>ファイルが指定されてないみたいです。</p></body></html>");
		}

		private static string decode(string val)
		{
			// Dashes act as percent signs, e.g. "E3-81-82" becomes "%E3%81%82" and is decoded as
			// UTF-8 bytes.
			return HttpUtility.UrlDecode(("-"+val).Replace("-", "%"), enc);
		}
		
		private static string CreateBar (double parcent)
		{
			var ret = "";
			// Twenty cells; a fraction of 0.5 fills 10 with "#" and pads the rest with spaces.
			var filled = (int)(parcent * 20);
			
			for (var i = 0; i < 20; i++) {
				if (i >= filled)
					ret += "&nbsp;";
				else
					ret += "#";
			}
			
			return ret;
		}
	}
}
