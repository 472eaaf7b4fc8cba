using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>
    /// A copy of the built app folder, whose programs run the way the web server runs them.
    /// </summary>
    public sealed class App : IDisposable
    {
        static readonly string Built = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../app"));
        public static readonly Encoding Sjis = CodePagesEncodingProvider.Instance.GetEncoding(932);
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));

        public App()
        {
            Exec("cp", "-a", Built, Dir);
            Exec("rm", "-rf", Path.Combine(Dir, "temp"));
        }

        public static string Hex(string path) => BitConverter.ToString(Encoding.UTF8.GetBytes(path));

        /// <summary>Runs <c>mono Dir/exe [arg]</c>, with QUERY_STRING where a query is given, and returns the page, read as Shift_JIS.</summary>
        public string Cgi(string exe, string query = null, string arg = null)
        {
            var psi = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
            psi.ArgumentList.Add(Path.Combine(Dir, exe));
            if (arg != null) psi.ArgumentList.Add(arg);
            if (query != null) psi.Environment["QUERY_STRING"] = query;
            psi.Environment["XDG_DATA_HOME"] = Path.Combine(Dir, "home");
            using var p = Process.Start(psi);
            var page = new MemoryStream();
            p.StandardOutput.BaseStream.CopyTo(page);
            p.WaitForExit();
            return Sjis.GetString(page.ToArray());
        }

        public static void Exec(string file, params string[] args)
        {
            using var p = Process.Start(file, args);
            p.WaitForExit();
            if (p.ExitCode != 0) throw new Exception(file + " exited " + p.ExitCode);
        }

        public void Dispose() => Directory.Delete(Dir, true);
    }
}
