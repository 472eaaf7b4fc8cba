/*
 * Reads conversion settings from an XML parameter file, measures the input video's duration with a
 * batch script, then converts the video into numbered .3g2 segments through repeated batch calls,
 * each starting where the last one stopped. The batch scripts report back only through files: a
 * temp file for the duration, and the shared common log for how far each pass got. While it runs,
 * a mutex file holds the input's file name. The length log records the total duration and the time
 * converted so far.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Text.RegularExpressions;

using CommonLib;

namespace convertbg
{
    class Program
    {
        static void Main()
        {
            ConvParam param = new XmlSerializer(typeof(ConvParam)).Deserialize(new MemoryStream(File.ReadAllBytes(PathConf.param))) as ConvParam;

            Console.WriteLine("{0}の変換を開始します。", Path.GetFileName(param.Title));
            File.WriteAllText(PathConf.mutex, Path.GetFileName(param.Input));

            //出力先ディレクトリ
            if (!Directory.Exists(param.Output)) Directory.CreateDirectory(param.Output);

            ///////////////////////////////////////////////////////////////

            //動画の再生時間を取得する。
            Console.WriteLine("再生時間取得中...");
            // Matches a line such as "Duration: 00:12:34.5", whose duration group "00:12:34.5"
            // parses to 12 minutes 34.5 seconds.
            Regex re = new Regex("Duration: (?<duration>(?<hour>\\d{2}):(?<min>\\d{2}):(?<sec>\\d{2}).(?<msec>\\d))");
            string tmpFile = Path.GetTempFileName();
            StartWaitProcess(Path.Combine(PathConf.adir, "bat/GetDuration.bat"), "\"" + param.Input + "\" \"" + tmpFile + "\"");
            
            // If no line matches, dur stays zero, so the loop condition (0 < -1) fails and no
            // segment is written.
            TimeSpan dur = new TimeSpan();
            foreach (string line in File.ReadAllLines(tmpFile))
            {
                if (!re.IsMatch(line)) continue;
                Match m = re.Match(line);
                dur = TimeSpan.Parse(m.Groups["duration"].Value);
                File.WriteAllText(PathConf.clengthlog, m.Groups["duration"].Value);
                break;
            }

            Console.WriteLine("再生時間：{0}", dur);

            ///////////////////////////////////////////////////////////////

            TimeSpan passed = new TimeSpan();
            // Each pass writes one segment starting at passed. It stops once less than one second
            // of the video remains, or when a pass converts nothing.
            for (int i = 1; passed.TotalSeconds < dur.TotalSeconds - 1; i++)
            {
                // A leftover tmp.3g2 in the temp directory is removed with DelTmp.bat before the
                // pass runs.
                if (File.Exists(Path.Combine(PathConf.tdir, "tmp.3g2"))) StartWaitProcess(Path.Combine(PathConf.adir, "bat/DelTmp.bat"), "");  //retry
                Console.WriteLine("{1}から({0}番目)変換中...\nVB：{2} AB：{3} FPS：{4}", i, passed, param.Vb, param.Ab, param.Fps);
                string bat = Path.Combine(PathConf.adir, "bat/Convert.bat");
                string arg = "\"{0}\" {1} {2} {3} {4} {5} \"{6}\" \"{7}\"";
                // Segment numbers are zero-padded to three digits, so pass 1 writes 001.3g2. The
                // start offset is passed as a number of seconds.
                StartWaitProcess(bat, string.Format(arg, param.Input, param.Vb, param.Ab, param.Fps, passed.TotalSeconds, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Path.Combine(param.Output, i.ToString("000") + ".3g2")));

                double sec = 0;
                Regex timeRegex = new Regex("time=(?<sec>\\d+\\.\\d)");
                // Reading the log in reverse picks the last time= value, the furthest progress of
                // this pass. For example, "time=123.4" advances passed by 123.4 seconds.
                foreach (string line in File.ReadAllLines(PathConf.commonlog).Reverse())
                {
                    if (!timeRegex.IsMatch(line)) continue;
                    Match m = timeRegex.Match(line);
                    sec = Double.Parse(m.Groups["sec"].Value);
                    break;
                }
                if (sec > 0) passed = passed.Add(new TimeSpan((long)(sec * TimeSpan.TicksPerSecond)));
                else break;

                //再生時間を更新
                var past = File.ReadAllLines(PathConf.clengthlog);
                TimeSpan olddur = new TimeSpan();
                // After the first duration write the log has one line, so olddur starts at zero.
                // Later passes read back the cumulative second line.
                if (past.Length == 2) olddur = TimeSpan.Parse(past[1]);

                TimeSpan newdur = olddur.Add(new TimeSpan((long)(sec * TimeSpan.TicksPerSecond)));
                File.WriteAllLines(PathConf.clengthlog, new string[] { dur.ToString(), newdur.ToString() });
            }

            File.Delete(PathConf.mutex);
        }

        /// <summary>
        /// Runs the file directly, without a shell or a window, and blocks until it exits. The exit
        /// code is not read, so results come back only through the files the script writes.
        /// </summary>
        static void StartWaitProcess(string file, string arg)
        {
            Process process = new Process();
            process.StartInfo.FileName = file;
            process.StartInfo.Arguments = arg;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            process.WaitForExit();
            process.Dispose();
        }
    }
}
