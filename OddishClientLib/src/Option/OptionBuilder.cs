using System;

using System.Collections.Generic;

using System.Text;



namespace OddishClientLib.Option

{

    /// <summary>
    /// Builds a command line as " name=value" pairs in the order they were added, matching the
    /// format OptionParser reads; a value holding spaces is written as name="value".
    /// </summary>
    public class OptionBuilder

    {

        private List<Tuple<string, string>> args = new List<Tuple<string, string>>();



        public OptionBuilder Add(string name, string value)

        {

            args.Add(new Tuple<string, string>(name, value));

            return this;

        }



        public override string ToString()

        {

            var builder = new StringBuilder();

            foreach (var arg in args)

            {

                // A value holding spaces is quoted, so it stays one argument.
                var isQuoted = null != arg.Item2 && arg.Item2.IndexOfAny(new[] { ' ', '\t' }) >= 0;
                builder.AppendFormat(isQuoted ? " {0}=\"{1}\"" : " {0}={1}", arg.Item1, arg.Item2);

            }

            return builder.ToString();

        }

    }

}
