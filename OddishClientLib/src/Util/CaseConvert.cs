/*
 * Turns kebab-case into PascalCase by capitalizing each hyphen-separated word: "f-release" gives
 * "FRelease".
 */
using System;
using System.Linq;

namespace OddishClientLib.Util
{
    public class CaseConvert
    {
        public static string KebabToCamel(string str)
        {
            string[] words = str.Split('-');
            return String.Join("", words.Select(word => word.First().ToString().ToUpper() + word.Substring(1)));
        }
    }
}
