/*
 * Entry point: args[0] is the cycle count, args[1] names the test and args[2] is the disk-IO mode
 * flag; it opens the matching test form modally.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace RAM_TEST
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            path = path.Substring(0, path.Length - 11);
            LogDebug.Log.SetLogPath("");

            // Matching is by substring, and fewer than two arguments makes this index throw.
            if (args[1].Contains("Full Pattern Test"))
            {
                Full_Pattern knnTestFrom =
                       new Full_Pattern(Convert.ToInt32(args[0]), Convert.ToInt32(args[2]));
                knnTestFrom.ShowDialog();
            }
            else if (args[1].Contains("Checkerboard Test"))
            {
                Checkboard checkter = new Checkboard(Convert.ToInt32(args[0]), Convert.ToInt32(args[2]));
                checkter.ShowDialog();
            }
        }
    }
}
