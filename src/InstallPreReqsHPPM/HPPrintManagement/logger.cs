/*
 * Appends timestamped lines with a level tag to a log file whose path is shared static state, so
 * configureLogFileName changes the target for every later call in the process. Each public method
 * only picks a level tag and passes its text to one private writer.
 */
using System;
using System.IO;

namespace IXVEVO.Driver.Tools.PrintManagementLib
{
    public static class logger
    {
        private static string strLogFile = "PrintManagement.log";

        /// <summary>
        /// Logs to path + ".log" from now on.
        /// </summary>
        public static void configureLogFileName(string path)
        {
            strLogFile = path + ".log";
        }

        public static void Info(string message, string method)
        {
            WriteLine("INFO", message, method);
        }

        public static void Warn(string message, string method)
        {
            WriteLine("WARN", message, method);
        }

        public static void Error(string message, string method)
        {
            WriteLine("ERROR", message, method);
        }

        public static void Error(string message, Exception ex, string method)
        {
            WriteLine("ERROR", message + " " + ex, method);
        }

        public static void Fatal(string message, string method)
        {
            WriteLine("FATAL", message, method);
        }

        private static void WriteLine(string level, string message, string method)
        {
            // Gives a line such as "yyyy-MM-ddTHH:mm:ss ERROR [WriteQAttributesToXML] Cannot write
            // PrintQueues.xml", creates the file if it is missing, and lets I/O errors reach the
            // caller.
            File.AppendAllText(strLogFile, DateTime.Now.ToString("s") + " " + level + " [" + method + "] " + message + Environment.NewLine);
        }
    }
}
