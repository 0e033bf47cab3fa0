/*
 * The application log: each call appends one dated line, naming where it was written from, to
 * teldeZa.log in the user's temp folder.
 */
using System;
using System.IO;

namespace dralaNor.commonFunctions
{
    public class logger
    {
        private static readonly object logLock = new object();

        public static void ApplicationLog(string source, string message)
        {
            lock (logLock)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "teldeZa.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + source + ": " + message + Environment.NewLine);
            }
        }
    }
}
