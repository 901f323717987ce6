/*
 * Holds the executable file names and their extension-free names for three programs, plus the
 * environment names, with AllEnv listing all six environments.
 */
namespace OddishClientLib
{
    public class Constants
    {
        public const string MewDownloaderExe = "MewDownloader.exe";
        public const string OddishClientUpdaterExe = "OddishClientUpdater.exe";
        public const string OddishClientPcExe = "OddishClientPc.exe";

        public const string MewDownloader = "MewDownloader";
        public const string OddishClientUpdater = "OddishClientUpdater";
        public const string OddishClientPc = "OddishClientPc";

        /// <summary>
        /// AllEnv appears before the constants it lists, but const values are put in at compile
        /// time, so the array never holds nulls.
        /// </summary>
        public static readonly string[] AllEnv = {EnvLocal, EnvStaging, EnvRelease, EnvFRelease, EnvCensor, EnvFCensor};

        public const string EnvLocal = "local";
        public const string EnvStaging = "staging";
        public const string EnvRelease = "release";
        public const string EnvFRelease = "f-release";

        public const string EnvCensor = "censor";
        public const string EnvFCensor = "f-censor";
    }
}
