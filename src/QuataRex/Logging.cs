/*
 * Appends a timestamped line per call to a log file in the site's App_Data folder, creating the
 * folder when it is absent; a single static lock keeps concurrent requests in one application
 * domain from interleaving their writes.
 */
using System;
using System.IO;
using System.Web;

namespace QuataRex
{
    public class Logging
    {
        private static readonly object TraceLock = new object();

        /*
         * Appends one line (time, username, message) to App_Data/trace.log under the site's root
         */
        public static void WriteTraceFile(string username, string message)
        {
            var folder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            lock (TraceLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "trace.log"),
                      String.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, username, message, Environment.NewLine));
            }
        }
    }
}
