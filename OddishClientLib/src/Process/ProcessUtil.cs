/*
 * Checks whether a process is running by name, by id, by name and id together, or by name and
 * executable path. Every check catches exceptions and answers false, so an error while reading
 * process information looks the same as the process not running.
 */
using System;

using System.Diagnostics;

using System.Linq;






namespace OddishClientLib.Process

{

    public class ProcessUtil

    {

        /// <summary>
        /// Returns true only when a process with this name also has this id, so an id now held by
        /// another program does not count.
        /// </summary>
        public static bool IsProcessRunning(string processName, int processId)

        {

            try

            {

                // GetProcessesByName matches the friendly name, without the .exe extension.
                var processes = System.Diagnostics.Process.GetProcessesByName(processName);

                if (0 < processes.ToList().Count)

                {

                    foreach(var process in processes)

                    {

                        if (process.Id == processId)

                        {

                            return true;

                        }

                    }

                }

            }

            catch

            {

            }



            return false;

        }



        /// <summary>
        /// Any process with the name counts, whatever its id or path.
        /// </summary>
        public static bool IsProcessRunning(string processName)

        {

            try

            {

                var processes = System.Diagnostics.Process.GetProcessesByName(processName);

                if (0 < processes.ToList().Count)

                {

                    return true;

                }

            }

            catch (Exception)

            {

            }



            return false;

        }



        public static bool IsProcessRunning(int processId)

        {

            try

            {

                // GetProcessById throws ArgumentException when no process has the id, so that case
                // reaches the catch and returns false.
                var process = System.Diagnostics.Process.GetProcessById(processId);

                if (process != null)

                {

                    return true;

                }



            }

            catch (Exception)

            {

            }



            return false;

        }



        /// <summary>
        /// Returns true when a process with this name runs from one of exePaths, compared as path
        /// strings ignoring case, so copies installed in different folders can be told apart.
        /// </summary>
        public static bool IsProcessRunning(string processName, OddishPath[] exePaths)

        {

            try

            {

                var processes = System.Diagnostics.Process.GetProcessesByName(processName);

                if (0 < processes.ToList().Count)

                {

                    foreach (var process in processes)

                    {

                        // MainModule can throw for processes this one cannot inspect; those are skipped.
                        string executablePath;

                        try

                        {

                            executablePath = new OddishPath(process.MainModule.FileName, BaseDirEnum.NoBaseDir).ToString();

                        }

                        catch (Exception)

                        {

                            continue;

                        }

                        foreach (var exePath in exePaths)

                        {

                            if (string.Equals(executablePath, exePath.ToString(), StringComparison.OrdinalIgnoreCase))

                            {

                                return true;

                            }

                        }

                    }

                }

            }

            catch (Exception)

            {

            }



            return false;

        }



    }

}
