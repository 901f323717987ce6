/*
 * Holds the paths and task id for one file being signed, derived from its full path and the
 * manager's current work and cache directories. Building an instance also creates the cache
 * subfolder that will receive the signed copy.
 */
using System;
using System.IO;

namespace OddishClientLib.DigitalSignature
{
    class DigitalSignatureFileInfo
    {
        #region property

        public string FullPath;
        public string BaseName;
        public string RelativePath;
        public string DownloadFileUrl;
        public string CacheFullPath;
        public ulong SignTaskId;
        public byte[] md5;

        #endregion

        #region constructor

        public DigitalSignatureFileInfo(string fileFullPath)
        {
            FullPath = fileFullPath;

            // Init sign task id, id = random * ticks
            var r = new Random(Guid.NewGuid().GetHashCode());

            // r.Next(1,1000) gives 1 to 999; the product with the tick count is computed in long,
            // which in the default unchecked context wraps rather than throws before the cast to
            // ulong.
            SignTaskId = (ulong) (r.Next(1,1000)*DateTime.Now.Ticks);

            PathParse();
        }

        #endregion

        #region private

        private void CreateCacheFolder()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFullPath));
        }

        private void PathParse()
        {
            BaseName = Path.GetFileName(FullPath);
            // Example: work dir "D:\out\app" and file "D:\out\app\bin\a.dll" give "\bin\a.dll".
            // The cache path then becomes the cache dir plus "\app\bin\a.dll", keeping the work
            // folder's last name.
            RelativePath = FullPath.Replace(DigitalSignatureManager.CurrentWorkDir, "");
            DownloadFileUrl = DigitalSignatureSignOperate.DOWNLOAD_PREFIX + BaseName;
            var s = DigitalSignatureManager.CurrentWorkDir.Split(new[] {Path.DirectorySeparatorChar});
            CacheFullPath = DigitalSignatureManager.CurrentCacheDir + "\\" + s[s.Length - 1] + RelativePath;
            CreateCacheFolder();
        }

        #endregion
    }
}
