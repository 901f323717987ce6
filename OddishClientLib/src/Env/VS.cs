/*
 * Reports whether a debugger is attached to the current process.
 */
using System.Diagnostics;



namespace OddishClientLib.Env

{
    public class VS

    {

        public static bool IsRunInVS()

        {

            return Debugger.IsAttached;

        }

    }

}
