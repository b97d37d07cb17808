/*
 * Appends timestamped INFO and ERROR lines to log\log.txt, a path resolved through the current
 * request's Server.MapPath, so logging only works inside a request. Each call opens, writes and
 * closes the file.
 */
using System;
using System.IO;
using System.Web;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    public class CoreLogger
    {
        public static void Info(string methodName, string message)
        {
            string path = HttpContext.Current.Server.MapPath("log\\log.txt");
            // The static lock serializes writers within this process; FileMode.Append creates the
            // file if absent, but its folder must already exist.
            lock (_syncObject)
            {
                using (FileStream fileStream = File.Open(path, FileMode.Append))
                {
                    using (StreamWriter sw = new StreamWriter(fileStream))
                    {
                        sw.WriteLine("{2} - INFO: [{0}] :: {1}", methodName, message, DateTime.Now);
                    }
                }
            }
        }

        public static void Error(string methodName, Exception exception)
        {
            string path = HttpContext.Current.Server.MapPath("log\\log.txt");
            lock (_syncObject)
            {
                using (FileStream fileStream = File.Open(path, FileMode.Append))
                {
                    using (StreamWriter sw = new StreamWriter(fileStream))
                    {
                        // The exception is formatted with its ToString, so the line includes type,
                        // message and stack trace.
                        sw.WriteLine("{2} - ERROR: [{0}] :: {1}", methodName, exception, DateTime.Now);
                    }
                }
            }
        }

        private static readonly object _syncObject = new object();
    }
}
