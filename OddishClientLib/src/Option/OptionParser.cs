/*
 * Finds a command-line option given either as name=value or as the name followed by its value; the
 * first match wins, and "" means not found. For example, ["port", "80"] with "port" gives "80".
 */
using System;






namespace OddishClientLib.Option

{
    public class OptionParser

    {

        public static string GetOptionValue(string[] args, string optName)

        {

            for (int i = 0; i < args.Length; i++)

            {

                string arg = args[i];



                // Format: optName=optValue

                if (arg.StartsWith(optName + "="))

                {

                    return arg.Substring((optName + "=").Length);

                }



                // Format: optName optValue

                if (arg == optName && i + 1 < args.Length)

                {

                    // A name that is the last argument has no value, so the scan carries on past
                    // it.
                    return args[i + 1];

                }

            }

            return "";

        }

    }

}
