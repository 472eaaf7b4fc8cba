/*
 * Runs as a CGI program that writes a Shift_JIS HTML listing of one directory's subdirectories and
 * files. The directory comes from the single argument, decoded from dash-separated hex UTF-8
 * bytes, or else from the configured root. If IsUnder rejects it, the root is used instead. Each
 * subdirectory links back to files.exe and each file links to convert.exe, both carrying the path
 * in the hex form that encode produces.
 */
using System;
using System.Web;
using System.IO;

namespace FMCGI
{
    class Program
    {
        /// <summary>
        /// Code page 932 is Shift_JIS, which matches the charset declared in the header.
        /// </summary>
        static System.Text.Encoding sjis = System.Text.Encoding.GetEncoding(932);
        static System.Text.Encoding enc = System.Text.Encoding.UTF8;

        static void Main(string[] args)
        {
            Console.OutputEncoding = sjis;
            string path;

            if (args.Length == 1) {
                path = decode(args[0]);
            } else {
                path = FMCGI.Properties.Settings.Default.ROOTDIR;
            }
            if (!CommonLib.PathConf.IsUnder(path, FMCGI.Properties.Settings.Default.ROOTDIR)) path = FMCGI.Properties.Settings.Default.ROOTDIR;
            
            // The explicit "\n" plus WriteLine's own newline give the blank line that ends the CGI
            // headers.
            Console.WriteLine("Content-Type:text/html;charset=shift_jis\n");
            Console.WriteLine(
                "<html><head><title>{0}</title></head><body><h1>{0}</h1><hr /><p>"
                , HttpUtility.HtmlEncode(path)
            );
            foreach (string dir in Directory.GetDirectories(path)) {
                string name = Path.GetFileName(dir);
                Console.WriteLine(
                    "<a href='files.exe?{0}'><img style='border-style:none;' src='{2}/img/dir.gif' alt='[D]' />{1}</a><br />\n"
                    , encode(dir), HttpUtility.HtmlEncode(name), CommonLib.PathConf.curl
                );
            }
            foreach (string file in Directory.GetFiles(path)) {
                string name = Path.GetFileName(file);
                Console.WriteLine(
                    "<a href='convert.exe?path={0}'><img style='border-style:none;' src='{2}/img/file.gif' alt='[F]' />{1}</a><br />\n"
                    , encode(file), HttpUtility.HtmlEncode(name), CommonLib.PathConf.curl
                );
            }
            Console.WriteLine("</p><hr /></body></html>");
        }

        static string encode(string val)
        {
            // Turns each UTF-8 byte into two hex digits joined by dashes, so "AB" becomes "41-42".
            return BitConverter.ToString(enc.GetBytes(val));
        }

        static string decode(string val)
        {
            // BitConverter puts dashes only between bytes, so one "%" is prepended. For example,
            // "41-42" becomes "%41%42", which decodes to "AB".
            return HttpUtility.UrlDecode("%"+val.Replace("-", "%"), enc);
        }
    }
}
