using System;

using System.Collections.Generic;

using System.Text;



namespace OddishClientLib.Option

{

    /// <summary>
    /// Builds a command line as " name=value" pairs in the order they were added, matching the
    /// format OptionParser reads.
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

                // Values are not quoted, so a value holding spaces splits into separate arguments.
                builder.AppendFormat(" {0}={1}", arg.Item1, arg.Item2);

            }

            return builder.ToString();

        }

    }

}
