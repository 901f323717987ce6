/*
 * Groups tests of the library's small helpers: option building and parsing, process lookup, device
 * addresses, RSA, MD5, hex and case conversion, the XML-serialisable dictionary, directory
 * copying, image helpers and embedded resources. Some tests start the system programs printf and
 * sleep, use paths under /usr/bin, or open network interfaces. Most checks are round trips or a
 * stated rule of one helper.
 */
using OddishClientLib.Device;
using OddishClientLib.Option;
using OddishClientLib.Process;
using OddishClientLib.Util;
using OddishClientLib.Util.DirectoryFile;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Serialization;
using Xunit;
using RSA = OddishClientLib.Util.RSA;

namespace OddishClientLib.Tests
{
    public class UtilTests
    {
        [Fact]
        public void OptionsBuiltAreReadBack()
        {
            // A started program gets the arguments as the system splits the command line; printf shows them.
            var commandLine = new OptionBuilder().Add("env", "staging").Add("dir", "/tmp/my builds").Add("port", "8080").ToString();
            // printf reuses "%s|" for each extra argument, so its output joins the split arguments
            // with bars, and a quoted value containing a space stays one argument.
            var printf = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("printf", "%s|" + commandLine) {
                UseShellExecute = false, RedirectStandardOutput = true });
            // RemoveEmptyEntries drops the empty piece after the final bar.
            var args = printf.StandardOutput.ReadToEnd().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            printf.WaitForExit();
            Assert.Equal("staging", OptionParser.GetOptionValue(args, "env"));
            Assert.Equal("/tmp/my builds", OptionParser.GetOptionValue(args, "dir"));
            Assert.Equal("8080", OptionParser.GetOptionValue(args, "port"));
            // A missing option gives an empty string, not null.
            Assert.Equal("", OptionParser.GetOptionValue(args, "missing"));
            // The value is the element after the name; a name in last place has nothing after it
            // and gives "".
            Assert.Equal("b", OptionParser.GetOptionValue(new[] { "a", "b" }, "a"));
            Assert.Equal("", OptionParser.GetOptionValue(new[] { "b", "a" }, "a"));
        }

        [Fact]
        public void TellsWhetherAProcessRuns()
        {
            // sleep 30 keeps a process alive through the checks; finally kills it so it does not
            // outlive the test.
            var process = System.Diagnostics.Process.Start("sleep", "30");
            try {
                Assert.True(ProcessUtil.IsProcessRunning("sleep"));
                Assert.True(ProcessUtil.IsProcessRunning(process.Id));
                Assert.True(ProcessUtil.IsProcessRunning("sleep", process.Id));
                // The path overload is true only when the process's executable is among the listed
                // paths.
                Assert.True(ProcessUtil.IsProcessRunning("sleep", new[] { new OddishPath("/usr/bin/true"), new OddishPath("/usr/bin/sleep") }));
                Assert.False(ProcessUtil.IsProcessRunning("sleep", new[] { new OddishPath("/usr/bin/true") }));
                // Id -1 matches no process.
                Assert.False(ProcessUtil.IsProcessRunning("sleep", -1));
            } finally {
                process.Kill();
                process.WaitForExit();
            }
            // After WaitForExit the id is no longer reported as running.
            Assert.False(ProcessUtil.IsProcessRunning(process.Id));
            // The random suffix keeps the name from matching any real process.
            Assert.False(ProcessUtil.IsProcessRunning("no-such-process-" + Guid.NewGuid().ToString("N").Substring(0, 6)));
        }

        [Fact]
        public void DeviceInfoHasTheMachinesAddresses()
        {
            var info = Device.Device.DeviceInfo;
            // IpAddress is IPv4 text, and MacAddress is upper-case colon-separated pairs belonging
            // to an interface that is up.
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(info.IpAddress).AddressFamily);
            Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", info.MacAddress);
            Assert.Contains(info.MacAddress.Replace(":", ""), NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => OperationalStatus.Up == n.OperationalStatus).Select(n => n.GetPhysicalAddress().ToString()));
        }

        [Fact]
        public void RsaEncryptsAndDecryptsBothWays()
        {
            // Item1 is the private key XML and Item2 the public one; the generated key has 2048
            // bits.
            var keys = RSA.GenerateRSAKeys();
            var generated = new System.Security.Cryptography.RSACryptoServiceProvider();
            generated.FromXmlString(keys.Item1);
            Assert.Equal(2048, generated.KeySize);
            // Non-ASCII text checks that encoding survives the round trip.
            var toPrivate = RSA.EncryptByPublicKey(keys.Item2, "hello 세계");
            Assert.Equal("hello 세계", RSA.DecryptByPrivateKey(keys.Item1, toPrivate));
            // Encrypting with the private key and decrypting with the public one also round-trips.
            var toPublic = RSA.EncryptByPrivateKey(keys.Item1, "signed");
            Assert.Equal("signed", RSA.DecryptByPublicKey(keys.Item2, toPublic));
        }

        [Fact]
        public void SmallUtilsConvert()
        {
            var file = Path.Combine(TestDir.Create(), "abc.txt");
            File.WriteAllText(file, "abc");
            // The expected value is the lowercase hex MD5 digest of "abc", and hashing a file with
            // that content must match it.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".ToMd5String());
            Assert.Equal("abc".ToMd5String(), Md5.CalculateFile(file).AsString());
            Assert.True(Md5.Md5Compare(Md5.CalculateString("abc").AsBytes(), Md5.CalculateFile(file).AsBytes()));
            Assert.False(Md5.Md5Compare(Md5.CalculateString("abd").AsBytes(), Md5.CalculateFile(file).AsBytes()));
            // Md5Compare returns false for two empty arrays, so an empty hash never matches.
            Assert.False(Md5.Md5Compare(new byte[0], new byte[0]));
            // A missing file gives null bytes and an empty string instead of an exception.
            Assert.Null(Md5.CalculateFile(file + ".missing").AsBytes());
            Assert.Equal("", Md5.CalculateFile(file + ".missing").AsString());

            // The hex parser skips spaces and accepts lowercase; the formatter writes lowercase
            // without spaces.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, Hex.HexStringToByteArray("0A ff"));
            Assert.Equal("0aff", Hex.ByteArrayToHexString(new byte[] { 0x0A, 0xFF }));
            // Each dash-separated word is capitalised, including the first.
            Assert.Equal("MewDownloader", CaseConvert.KebabToCamel("mew-downloader"));
            // Two dashes in a row leave an empty word, which throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => CaseConvert.KebabToCamel("a--b"));

            // The dictionary round-trips through XmlSerializer; an empty one comes back empty.
            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            var writer = new StringWriter();
            serializer.Serialize(writer, new SerializableDictionary<string, int> { ["one"] = 1, ["two"] = 2 });
            var read = (SerializableDictionary<string, int>)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(2, read["two"]);
            writer = new StringWriter();
            serializer.Serialize(writer, new SerializableDictionary<string, int>());
            Assert.Empty((SerializableDictionary<string, int>)serializer.Deserialize(new StringReader(writer.ToString())));
        }

        [Fact]
        public void DirectoryTreesAreCopiedAndDeleted()
        {
            var source = TestDir.Create();
            Directory.CreateDirectory(Path.Combine(source, "sub", "deep"));
            File.WriteAllText(Path.Combine(source, "top.txt"), "top");
            File.WriteAllText(Path.Combine(source, "sub", "deep", "leaf.txt"), "leaf");
            var destination = Path.Combine(TestDir.Create(), "copy");

            // CopyDirectory creates the destination and copies nested folders.
            DirectoryUtil.CopyDirectory(source, destination);
            Assert.Equal("leaf", File.ReadAllText(Path.Combine(destination, "sub", "deep", "leaf.txt")));

            File.WriteAllText(Path.Combine(destination, "sub", "stale.txt"), "stale");
            File.WriteAllText(Path.Combine(destination, "extra.txt"), "extra");
            File.WriteAllText(Path.Combine(source, "top.txt"), "new top");
            // After this call the top-level extra.txt survives and top.txt is overwritten, but
            // stale.txt under sub is gone.
            DirectoryUtil.CopyContentToDirectory(source, destination);
            Assert.Equal("new top", File.ReadAllText(Path.Combine(destination, "top.txt")));
            Assert.False(File.Exists(Path.Combine(destination, "sub", "stale.txt")));
            Assert.True(File.Exists(Path.Combine(destination, "extra.txt")));

            DirectoryUtil.DeleteDirectory(destination);
            Assert.False(Directory.Exists(destination));

            // Holding the file open without sharing makes the copy fail, and the IOException
            // reaches the caller.
            using (new FileStream(Path.Combine(source, "sub", "deep", "leaf.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
                Assert.Throws<IOException>(() => DirectoryUtil.CopyDirectory(source, destination));
            }
        }

        [Fact]
        public void ImagesAreClippedConvertedAndLoaded()
        {
            var square = new Bitmap(20, 20);
            using (var g = Graphics.FromImage(square)) {
                g.Clear(Color.Red);
            }
            // ClipToCircle leaves the corners transparent and keeps the centre's colour.
            var circle = (Bitmap)square.ClipToCircle();
            Assert.Equal(0, circle.GetPixel(0, 0).A);
            Assert.Equal(Color.Red.ToArgb(), circle.GetPixel(10, 10).ToArgb());
            // ToIcon keeps the bitmap's 20-pixel width.
            Assert.Equal(20, square.ToIcon().Width);

            var png = new MemoryStream();
            square.Save(png, ImageFormat.Png);
            // The server sends the same PNG for any path.
            using (var server = new LocalHttpServer((request, response) => LocalHttpServer.Reply(response, 200, "image/png", png.ToArray()))) {
                var loaded = (Bitmap)ImageUtil.GetImageFromUrl(server.Url + "avatar.png");
                Assert.Equal(20, loaded.Width);
                Assert.Equal(Color.Red.ToArgb(), loaded.GetPixel(5, 5).ToArgb());
            }
        }

        [Fact]
        public void MessageBoxCloseIconIsBuiltIn()
        {
            var assembly = typeof(OddishPath).Assembly;
            using (var reader = new System.Resources.ResourceReader(assembly.GetManifestResourceStream("OddishClientLib.g.resources"))) {
                // Resource keys are lower-case, while the path inside the compiled window keeps
                // its original casing, src/Ui.
                var parts = reader.Cast<System.Collections.DictionaryEntry>().ToDictionary(e => (string)e.Key, e => new StreamReader((Stream)e.Value).ReadToEnd());
                Assert.True(parts.ContainsKey("src/ui/close.png"));
                Assert.Contains("component/src/Ui/close.png", parts["src/ui/messageboxwindow.baml"]);
            }
        }
    }
}
