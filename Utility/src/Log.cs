using System;
using System.IO;

namespace Utility
{
    public enum LogLevel
    {
        DEBUG,
        INFO,
        ERROR,
    }

    public class Log
    {
        private static object _lock = new object();

        public static void Write(LogLevel level, string format, params object[] args)
        {
            // Several callers pass ready text that may hold braces, so it is formatted only when
            // arguments are given.
            string message = (args != null && args.Length > 0) ? String.Format(format, args) : format;
            try
            {
                lock (_lock)
                {
                    string folder = Directory.CreateDirectory(M2KUtil.getSettingPath()).FullName;
                    File.AppendAllText(folder + @"\OutlookSync.log", String.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
            catch { }
        }
    }
}
