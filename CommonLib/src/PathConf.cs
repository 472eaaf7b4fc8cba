/*
 * Resolves application folders and temp-file paths once, when the class is first used, from the
 * startup folder and a two-line config file; IsUnder tests path containment.
 */
using System.Windows.Forms;
using System.IO;

namespace CommonLib
{
	public class PathConf
	{
		public static string adir;
		public static string tdir;
		public static string cdir;
		public static string curl;
		public static string mutex;
		public static string param;
		public static string commonlog;
		public static string clengthlog;

		static PathConf()
		{
			adir     = Application.StartupPath;
			tdir     = Path.Combine(adir, "temp");
			if( !Directory.Exists(tdir) )	Directory.CreateDirectory(tdir);
			
			// Throws if datadir.conf is missing or has fewer than two lines; line one is resolved
			// against the startup folder.
			string[] lines = File.ReadAllLines( Path.Combine(adir, "datadir.conf") );
			cdir = Path.Combine( adir, lines[0] );
			curl = lines[1];

			mutex = Path.Combine(tdir, "convert.mutex");
			param = Path.Combine(tdir, "param.xml");
			commonlog = Path.Combine(tdir, "common.log");
			clengthlog = Path.Combine(tdir, "common-length.log");
		}

		/// <summary>
		/// Whether path is root or lies inside it, once both are made full paths.
		/// </summary>
		public static bool IsUnder(string path, string root)
		{
			// Trailing separators on both sides keep root C:\data from matching C:\data2 while
			// still matching C:\data itself.
			root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return (Path.GetFullPath(path) + Path.DirectorySeparatorChar).StartsWith(root, System.StringComparison.Ordinal);
		}
	}
}
