/*
 * Redirects Console output so that each WriteLine(string) line gets a local time stamp. Under a
 * debugger the stamps go to the existing console. Otherwise Open creates a log file in the
 * executable's directory, and Console.Out writes there until Close. The isOpening flag makes a
 * repeated Open or Close do nothing.
 */
using OddishClientLib.Env;

using System;

using System.IO;



namespace OddishClientLib.Log

{

    class AddTimePrefixPipe : TextWriter

    {

        private TextWriter output;



        public AddTimePrefixPipe(TextWriter output)

        {

            this.output = output;

        }



        public override System.Text.Encoding Encoding

        {

            get

            {

                return System.Text.Encoding.Default;

            }

        }



        public override void Write(char c)

        {

            output.Write(c);

        }



        /// <summary>
        /// Other writes pass through unchanged, and only this overload adds the prefix, for example
        /// "09:05:07.042 hello". The base WriteLine then sends the text and the newline through
        /// Write(char) to the wrapped writer.
        /// </summary>
        public override void WriteLine(string content)

        {

            var now = DateTime.Now;

            base.WriteLine(now.ToString("HH:mm:ss.fff ") + content);

        }

    }



    public class FileLog

    {

        private FileStream file;

        private StreamWriter fileWriter;

        private bool isOpening = false;



        public void Open(string filename)

        {

            if (isOpening)

                return;

            isOpening = true;

            if (VS.IsRunInVS())

            {

                Console.SetOut(new AddTimePrefixPipe(Console.Out));

            }

            else

            {

                var absPath = new OddishPath(BaseDirEnum.ExeDir, filename).ToString();

                // FileMode.Create empties an existing file, and ReadWrite sharing lets other
                // programs read the log while it is open.
                file = File.Open(absPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);

                fileWriter = new StreamWriter(file);

                fileWriter.AutoFlush = true;

                Console.SetOut(new AddTimePrefixPipe(fileWriter));

            }

        }



        /// <summary>
        /// Console.Out goes back to the standard output afterwards.
        /// </summary>
        public void Close()

        {

            if (!isOpening)

                return;

            isOpening = false;

            // Only the file case restores standard output; under a debugger the time-stamp pipe
            // stays on Console.Out.
            if (fileWriter != null)

            {

                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

                fileWriter.Close();

            }

            if (file != null)

            {

                file.Close();

            }

        }

    }

}
