using System;
using System.IO;

namespace Util
{
    /// <summary>
    /// The application log. Lines go to the console until Init names a folder, then also to
    /// log.txt in that folder.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();
        private static string _file;

        /// <summary>
        /// Starts writing to log.txt in the given folder.
        /// </summary>
        public static void Init(string folder)
        {
            Directory.CreateDirectory(folder);
            _file = Path.Combine(folder, "log.txt");
        }

        public static void WriteLine(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text;
            lock (_lock)
            {
                Console.Error.WriteLine(line);
                if (_file != null)
                {
                    try { File.AppendAllText(_file, line + Environment.NewLine); }
                    catch (IOException) { }
                }
            }
        }

        public static void WriteException(Exception ex)
        {
            WriteLine(ex.ToString());
        }
    }
}
