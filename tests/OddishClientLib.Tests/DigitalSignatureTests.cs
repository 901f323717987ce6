/*
 * Runs the signing service's Program on a background thread of the test process. It then drives
 * DigitalSignatureManager over a build folder to check which files get signed and how the signed
 * cache is reused. A file counts as signed when it has grown and still starts with its unsigned
 * bytes. Signed copies land under __SignedCache in the working directory, next to an XML database
 * keyed by MD5 hashes of the unsigned contents. A later run over identical inputs then copies from
 * the cache instead of sending files to the service again.
 */
using OddishClientLib.DigitalSignature;
using OddishClientLib.Util;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace OddishClientLib.Tests
{
    public class DigitalSignatureTests
    {
        /// <summary>
        /// The contents are chosen so that only files with a program extension and a leading "MZ"
        /// qualify: readme.txt starts with MZ but is text, and fake.exe has the extension but not
        /// the start.
        /// </summary>
        private static readonly byte[] Exe = Encoding.ASCII.GetBytes("MZ exe body");
        private static readonly byte[] Dll = Encoding.ASCII.GetBytes("MZ dll body");
        private static readonly byte[] UpperExe = Encoding.ASCII.GetBytes("MZ EXE body");
        private static readonly byte[] Text = Encoding.ASCII.GetBytes("MZ but a text file");
        private static readonly byte[] FakeExe = Encoding.ASCII.GetBytes("not a program");

        /// <summary>
        /// Points the signing code at the stand-in service, started in this process.
        /// </summary>
        private static void StartSigningService()
        {
            // The download prefix uses port 8091, while the readiness probe below polls port 8089.
            Environment.SetEnvironmentVariable("ODDISH_SIGN_SITE", "http://127.0.0.1");
            Environment.SetEnvironmentVariable("ODDISH_SIGN_DOWNLOAD_PREFIX", "http://127.0.0.1:8091/signed/");
            // Main's exception is captured so that the polling loop can fail at once instead of
            // waiting out all its retries.
            Exception failure = null;
            new Thread(() => {
                try {
                    SigningService.Program.Main(new string[0]);
                } catch (Exception e) {
                    failure = e;
                }
            }) { IsBackground = true }.Start();
            // The loop polls every 100 ms. After 1000 failed tries the exception filter no longer
            // matches and the WebException escapes, failing the test after roughly 100 seconds.
            for (var tries = 0; ; tries++) {
                try {
                    new WebClient().DownloadString("http://127.0.0.1:8089/api/win_stat?task_id=0");
                    return;
                } catch (WebException) when (tries < 1000) {
                    Assert.Null(failure);
                    Thread.Sleep(100);
                }
            }
        }

        private static void WriteUnsignedFiles(string dir)
        {
            File.WriteAllBytes(Path.Combine(dir, "app.exe"), Exe);
            // The sub folder must already exist; the caller creates it before the first write.
            File.WriteAllBytes(Path.Combine(dir, "sub", "lib.dll"), Dll);
            File.WriteAllBytes(Path.Combine(dir, "TOOL.EXE"), UpperExe);
            File.WriteAllBytes(Path.Combine(dir, "readme.txt"), Text);
            File.WriteAllBytes(Path.Combine(dir, "fake.exe"), FakeExe);
        }

        private static void AssertSigned(byte[] unsigned, string file)
        {
            var signed = File.ReadAllBytes(file);
            // Signing appends data, so the signed file is longer and begins with the exact
            // unsigned bytes.
            Assert.True(signed.Length > unsigned.Length);
            Assert.Equal(unsigned, signed.Take(unsigned.Length));
        }

        [Fact]
        public void SignsProgramsOfAFolderAndServesThemFromTheCacheAfterwards()
        {
            StartSigningService();
            var root = TestDir.Create();
            var work = Path.Combine(root, "build");
            Directory.CreateDirectory(Path.Combine(work, "sub"));
            WriteUnsignedFiles(work);
            // The expected cache lies under root, so the working directory is set there before
            // Init.
            Directory.SetCurrentDirectory(root);

            DigitalSignatureManager.Init();
            Assert.True(DigitalSignatureManager.SignForDirectorySync(work));

            AssertSigned(Exe, Path.Combine(work, "app.exe"));
            AssertSigned(Dll, Path.Combine(work, "sub", "lib.dll"));
            // An upper-case extension still counts as a program.
            AssertSigned(UpperExe, Path.Combine(work, "TOOL.EXE"));
            Assert.Equal(Text, File.ReadAllBytes(Path.Combine(work, "readme.txt")));
            Assert.Equal(FakeExe, File.ReadAllBytes(Path.Combine(work, "fake.exe")));
            var signedExe = File.ReadAllBytes(Path.Combine(work, "app.exe"));
            // The cache mirrors the signed folder under its own name, "build".
            Assert.Equal(signedExe, File.ReadAllBytes(Path.Combine(root, "__SignedCache", "build", "app.exe")));
            var database = File.ReadAllText(Path.Combine(root, "__SignedCache", "_sign_dic.xml"));
            // Database entries are keyed by the Base64 of the MD5 hash of the unsigned content.
            Assert.Contains(Convert.ToBase64String(Md5.CalculateString("MZ exe body").AsBytes()), database);
            Assert.Contains(Convert.ToBase64String(Md5.CalculateString("MZ dll body").AsBytes()), database);

            // The service's count of signed files is recorded so the test can show that an
            // identical second run sends nothing.
            var uploads = SigningService.Program.SignedFiles.Count;
            WriteUnsignedFiles(work);
            Assert.True(DigitalSignatureManager.SignForDirectorySync(work));

            Assert.Equal(uploads, SigningService.Program.SignedFiles.Count);
            // The copy taken from the cache is byte-for-byte the file signed the first time.
            Assert.Equal(signedExe, File.ReadAllBytes(Path.Combine(work, "app.exe")));
            AssertSigned(Dll, Path.Combine(work, "sub", "lib.dll"));

            // A signed copy gone from the cache is signed again, though the database still lists it.
            File.Delete(Path.Combine(root, "__SignedCache", "build", "app.exe"));
            WriteUnsignedFiles(work);
            Assert.True(DigitalSignatureManager.SignForDirectorySync(work));
            // Only app.exe lacks a cached copy, so exactly one more file reaches the service.
            Assert.Equal(uploads + 1, SigningService.Program.SignedFiles.Count);
            AssertSigned(Exe, Path.Combine(work, "app.exe"));
            AssertSigned(Dll, Path.Combine(work, "sub", "lib.dll"));
        }
    }
}
