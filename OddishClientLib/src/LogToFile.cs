/*
 * Writes a static, append-only log: Start opens one timestamped file and sets AutoFlush so each
 * line reaches disk at once, Print writes to it, and ShutDown closes it. Print does nothing before
 * Start or after ShutDown.
 */
using System;
using System.IO;

namespace OddishClientLib
{
    public class LogToFile
    {
        private static StreamWriter streamWriter;

        public static void Start()
        {
            // A second Start keeps the open file.
            if (streamWriter != null)
            {
                return;
            }

            // The file goes in the current working directory.
            streamWriter = File.AppendText("packer-" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".log.txt");
            streamWriter.AutoFlush = true;
        }

        public static void Print(string format, params object[] args)
        {
            if (streamWriter != null)
            {
                // The prefix joins the format before formatting, so args fill only placeholders
                // written by the caller.
                streamWriter.WriteLine(string.Format("[Signature]:" + format, args));
            }
        }

        public static void ShutDown()
        {
            if (streamWriter != null)
            {
                streamWriter.Close();
                // Clearing the writer lets a later Start open a new file.
                streamWriter = null;
            }
        }
    }
}
