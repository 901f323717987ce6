/*
 * Walks a build directory tree and turns each .exe and .dll in it into a signed file, using a
 * local cache so unchanged files are not sent to the signing service again. Each file's current
 * MD5 is compared with the one in DigitalSignatureDatabase, and the cache is checked for a signed
 * copy. If either is missing or different, the file is signed into the cache with retries and its
 * MD5 recorded; then the cached copy is copied over the work file. Init must run first, and
 * SignForDirectorySync sets the static work root that DigitalSignatureFileInfo reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OddishClientLib.Util;


namespace OddishClientLib.DigitalSignature
{

    public enum DigitalSignatureFileHandlerResultEnum
    {
        NORMAL = 0,
        IGNORE = 1,
        FAIL   = 2
    }

    public class DigitalSignatureManager
    {
        private static string CacheFolderName = "__SignedCache";
        private static string CurrentWorkRootDir = "";
        private static Dictionary<string, DigitalSignatureFileInfo> TasksMap = new Dictionary<string, DigitalSignatureFileInfo>();
        /// <summary>
        /// Counts files sent for signing across all SignForDirectorySync calls until CleanUp resets
        /// it.
        /// </summary>
        private static int CountOfResignFiles = 0;
        private static string[] FilterExtensions = {".exe", ".dll"};

        public static void Init()
        {
            DigitalSignatureDatabase.Init();
        }

        public static string CurrentWorkDir
        {
            get { return CurrentWorkRootDir; }
        }

        public static string CurrentCacheDir
        {
            get { return Path.Combine(Directory.GetCurrentDirectory(), CacheFolderName); }
        }

        public static void CleanUp()
        {
            CountOfResignFiles = 0;
        }

        public static bool SignForDirectorySync(string workRootDir, string baseDir = "")
        {
            // Must be set before the scan, since each DigitalSignatureFileInfo derives its
            // relative and cache paths from this value.
            CurrentWorkRootDir = workRootDir;
            var ret = ScanWorkDirectory(CurrentWorkRootDir, baseDir);
            Console.WriteLine("\n****** Resigned Files Count = {0} In Work Dir {1} ******\n", CountOfResignFiles, CurrentWorkDir);
            return ret;
        }

        /// <summary>
        /// Files in a folder are handled before its subfolders, depth first. An IGNORE result
        /// continues, and the first FAIL stops the whole walk and returns false up the recursion.
        /// </summary>
        private static bool ScanWorkDirectory(string dir, string baseDir)
        {
            foreach (var curDirFile in Directory.GetFiles(dir))
            {
                var handlerResult = FileInWorkDirectoryHandler(curDirFile, baseDir);
                if (DigitalSignatureFileHandlerResultEnum.FAIL == handlerResult)
                {
                    Console.WriteLine("*****");
                    return false;
                }
            }
            foreach (var curDir in Directory.GetDirectories(dir))
            {
                var result = ScanWorkDirectory(curDir, baseDir);
                if (!result) return false;
            }
            return true;
        }

        private static bool CheckFileExtensionValidate(string filePath)
        {
            if (filePath == null)
            {
                return false;
            }

            // The comparison ignores case, so "Setup.EXE" matches ".exe".
            for (int i = 0; i < FilterExtensions.Length; i++)
            {
                if (FilterExtensions[i].Equals(Path.GetExtension(filePath), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static DigitalSignatureFileHandlerResultEnum FileInWorkDirectoryHandler(string filePath, string baseDir)
        {
            // Both the content check and the extension check must pass, so a file whose content
            // type is EXEORDLLORCOM but whose extension is .com is still ignored.
            if (Util.FileTypeEnum.EXEORDLLORCOM != Util.FileType.GetFileType(filePath) || !CheckFileExtensionValidate(filePath))
            {
                LogToFile.Print("Ignore File : {0}", filePath);
                return DigitalSignatureFileHandlerResultEnum.IGNORE;
            }
            // Drops baseDir's length from the front when the path contains baseDir; for example,
            // baseDir "C:\out" with "C:\out\bin\a.dll" gives "\bin\a.dll". With the default empty
            // baseDir the whole path is kept, so database keys are absolute paths.
            var relativeFilePath = filePath.Contains(baseDir) ? filePath.Substring(baseDir.Length) : filePath;

            var md5FromDatabase = DigitalSignatureDatabase.GetMd5ByFilePath(relativeFilePath);

            var md5FromFile = Util.Md5.CalculateFile(filePath).AsBytes();

            // make file info
            var info = new DigitalSignatureFileInfo(filePath);

            if (md5FromDatabase != null && md5FromFile != null)
            {
                LogToFile.Print("md5FromDb = {0}, md5FromFile = {1}", System.Text.Encoding.ASCII.GetString(md5FromDatabase), System.Text.Encoding.ASCII.GetString(md5FromFile));
            }

            if (md5FromDatabase == null)
            {
                LogToFile.Print("md5FromDb = null ! there is no md5 in database ! ");
            }

            // If the file has not been signed, or its signed copy is gone from the cache
            if ((md5FromDatabase == null) ||(false == Util.Md5.Md5Compare(md5FromDatabase, md5FromFile)) || !File.Exists(info.CacheFullPath))
            {
                // Each failed attempt decrements times, and reaching 0 fails the file; with 3
                // tries, fail, fail, succeed leaves 1 and goes on. Exceptions thrown inside
                // SignIntoCache are not caught here.
                var times = DigitalSignatureConst.TIMES_TO_TRY_WHEN_FAIL;

                while (times > 0)
                {
                    var res = DigitalSignatureSignOperate.SignIntoCache(info);
                    if (res) break;
                    --times;
                    LogToFile.Print("\n **** Resigning File , resign times:({0}) **** \n", times);
                }

                if (times == 0)
                {
                    Console.WriteLine("\n ************************************************ \n");
                    Console.WriteLine("\n ****** Sign Failed !!! (File Path: {0}) ******** \n", info.FullPath);
                    Console.WriteLine("\n ************************************************ \n");
                    return DigitalSignatureFileHandlerResultEnum.FAIL;
                }

                CountOfResignFiles++;
                // The recorded hash is of the unsigned input, computed before signing, so a later
                // run over the same unsigned build finds a match and only copies the cached signed
                // file back.
                info.md5 = md5FromFile;
                DigitalSignatureDatabase.UpdateMd5ByFilePath(relativeFilePath, info.md5);
            }

            // Runs on both paths, so the work file is replaced by the cached signed copy even when
            // no signing was needed.
            DigitalSignatureSignOperate.CopyFromCacheToWorkDir(info);
            return DigitalSignatureFileHandlerResultEnum.NORMAL;
        }
    }
}
