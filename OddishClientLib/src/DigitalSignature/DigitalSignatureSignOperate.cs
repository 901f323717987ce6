/*
 * Signs one file through the remote service. A copy under a temporary name is uploaded with the
 * task id, and the status endpoint is polled until it reports success or time runs out. The signed
 * file is then downloaded into the cache path, and a separate step copies that cached file back
 * over the work file. The service address and download prefix can be overridden through
 * environment variables.
 */
using System;
using System.IO;
using System.Linq;
using OddishClientLib.DigitalSignature.Entity;

namespace OddishClientLib.DigitalSignature
{
    class DigitalSignatureSignOperate
    {
        private static string AUTH_TOKEN = "<AUTH_TOKEN>";

        private static string WEB_SITE = Environment.GetEnvironmentVariable("ODDISH_SIGN_SITE") ?? "http://signing-service.example";

        private static string API_URL = WEB_SITE + ":8089/api";

        private static string TASK_API_URL = API_URL + "/win_task";

        private static string TASK_STATUS_API_URL = API_URL + "/win_stat";

        private static string AUTH_CODE = "<AUTH_CODE>";

        private static int IntervalOfCheckSignStatusSeconds = 8;

        public static string DOWNLOAD_PREFIX = Environment.GetEnvironmentVariable("ODDISH_SIGN_DOWNLOAD_PREFIX") ?? "http://203.0.113.10:8091/signed/";

        /// <summary>
        /// 获取临时文件名称
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private static string GetTempBaseFileName(DigitalSignatureFileInfo info)
        {
            // Inserts "_" and the task id before the first dot of the name: "app.core.dll" with id
            // 42 gives "app_42.core.dll", and "setup" with no dot gives "setup_42".
            var p = info.BaseName.Split(new[] { '.' });
            var ext = info.BaseName.Substring(p[0].Length);
            return p[0] + "_" + $"{info.SignTaskId}" + ext;
        }


        /// <summary>
        /// 获取临时上传文件路径
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private static string GetTempUploadFilePath(DigitalSignatureFileInfo info)
        {
            return Path.GetDirectoryName(info.FullPath) + "\\" + GetTempBaseFileName(info);
        }


        /// <summary>
        /// 获取临时下载地址
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private static string GetTempDownloadFilePath(DigitalSignatureFileInfo info)
        {
            // The download uses the same temporary name as the upload, so one task's upload and
            // download share a name that differs per task id.
            return DOWNLOAD_PREFIX + GetTempBaseFileName(info);
        }


        /// <summary>
        /// Shared static counter of seconds slept while polling; it is reset before each poll.
        /// </summary>
        public static int ConsumeTimeSec = 0;

        public static bool SignIntoCache(DigitalSignatureFileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                Console.WriteLine("[Signature.Error] start sign error, fileInfo is null");
                return false;
            }

            var tempUploadFilePath = GetTempUploadFilePath(fileInfo);
            LogToFile.Print("[Signature.Info] uploading file to server [{0}]", tempUploadFilePath);
            // The upload copy sits next to the original and is deleted after the upload attempt,
            // whether that succeeded or not.
            File.Copy(fileInfo.FullPath, tempUploadFilePath, true);

            // 上传文件
            var isUploaded = DigitalSignatureHttp.UploadFile(TASK_API_URL, fileInfo.SignTaskId, tempUploadFilePath, AUTH_CODE, AUTH_TOKEN);
            // 删除临时文件
            File.Delete(tempUploadFilePath);
            if (!isUploaded)
            {
                return false;
            }
            // 查询签名状态
            ConsumeTimeSec = 0;
            // The do-while queries at least once, and only sleep time is counted, not request
            // time. With a 60-second limit, queries run after 0, 8, ... 56 counted seconds, eight
            // in all, before the loop gives up at 64.
            do
            {
                var result = DigitalSignatureHttp.QueryTaskResult(TASK_STATUS_API_URL, fileInfo.SignTaskId, AUTH_CODE);
                // A status of 0 means the task has finished; any other status leads to another
                // wait.
                if (result.Status == 0)
                {
                    String tempDownloadFilePath = GetTempDownloadFilePath(fileInfo);
                    String cacheFullPath = fileInfo.CacheFullPath;
                    Console.WriteLine("[Signature.Info] download signature finished file, from [{0}] to [{1}]", tempDownloadFilePath, cacheFullPath);
                    // 下载
                    DigitalSignatureHttp.DownloadFile(tempDownloadFilePath, cacheFullPath);
                    return true;
                }
                else
                {
                    System.Threading.Thread.Sleep(IntervalOfCheckSignStatusSeconds*1000);
                    ConsumeTimeSec += IntervalOfCheckSignStatusSeconds;
                    Console.WriteLine("[Signature.Info] querying file [{0}] signature status, task id = [{1}], status = [{2}], msg =[{3}], consume time [{4}] second",
                        fileInfo.RelativePath, fileInfo.SignTaskId, result.Status, result.Message, ConsumeTimeSec);
                }
            } while (ConsumeTimeSec < DigitalSignatureConst.TIMEOUT_SINGLE_SIGN_SEC);

            Console.WriteLine("[Signature.Error] sign failed, file path [{0}]", fileInfo.FullPath);
            return false;
        }

        public static void CopyFromCacheToWorkDir(DigitalSignatureFileInfo fileInfo)
        {
            if (!File.Exists(fileInfo.CacheFullPath))
            {
                LogToFile.Print("[Signature.Error] copy from cache to work dir error, file not found [{0}]", fileInfo.CacheFullPath);
            }
            // If the cached file is missing, the check above only logs, and this copy then throws.
            File.Copy(fileInfo.CacheFullPath, fileInfo.FullPath, true);
            LogToFile.Print("[Signature.Info] copy file from [{0}] to [{1}]", fileInfo.CacheFullPath, fileInfo.FullPath);
        }
    }
}
