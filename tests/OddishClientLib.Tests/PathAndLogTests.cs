/*
 * Covers OddishPath, a path wrapper for joining, inspecting and managing files, and two logging
 * helpers. FileLog sends console output to a time-stamped file beside the exe; LogToFile writes
 * prefixed lines to a packer log in the working directory. The path test builds a small tree under
 * a temporary folder and takes it through create, copy, move, replace, search and delete.
 */
using OddishClientLib.Log;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace OddishClientLib.Tests
{
    public class PathAndLogTests
    {
        [Fact]
        public void PathsJoinAndManageFiles()
        {
            var root = new OddishPath(TestDir.Create());
            // Separators are trimmed because either side may end with one.
            Assert.Equal(Path.GetTempPath().TrimEnd('/'), OddishPath.GetTempPath().ToString().TrimEnd('/'));
            Assert.Equal(Environment.CurrentDirectory, OddishPath.WorkDir().ToString());
            Assert.True(OddishPath.ExePath().IsFile());
            Assert.Equal(OddishPath.ExeDir().ToString(), OddishPath.ExePath().Dir().ToString());

            // A leading slash in Join still counts as relative, giving root/a/b rather than /a/b.
            var dir = root.Join("/a/b");
            Assert.Equal(Path.Combine(root.ToString(), "a", "b"), dir.ToString());
            Assert.False(dir.IsExist());
            dir.CreateDir();
            Assert.True(dir.IsDir());

            // With NoBaseDir the parts are joined as given, giving root/a/b/x.txt.
            var file = new OddishPath(BaseDirEnum.NoBaseDir, root.ToString(), "a", "b", "x.txt");
            File.WriteAllText(file.ToString(), "1");
            Assert.True(file.IsFile());
            Assert.Equal("x.txt", file.Filename());
            Assert.Equal(".txt", file.Extension());
            Assert.Equal(dir.ToString(), file.Dir().ToString());
            // Parent of a folder is the folder above it, while Dir of a file is its containing
            // folder.
            Assert.Equal(root.Join("a").ToString(), dir.Parent().ToString());

            var copy = dir.Join("y.txt");
            file.CopyTo(copy);
            // CopyTo refuses to overwrite an existing target and throws IOException.
            Assert.Throws<IOException>(() => file.CopyTo(copy));
            File.WriteAllText(copy.ToString(), "2");
            var moved = root.Join("z.txt");
            copy.MoveTo(moved);
            Assert.False(copy.IsExist());
            // Replace moves z.txt over x.txt, so x.txt ends up holding the "2" written to the
            // copy.
            moved.Replace(file);
            Assert.Equal("2", File.ReadAllText(file.ToString()));

            Assert.Equal(new[] { file.ToString() }, root.SearchFiles("*.txt", true).Select(p => p.ToString()));
            // Without the recursive flag only root's own files count, and z.txt is gone after
            // Replace.
            Assert.Empty(root.SearchFiles("*.txt"));
            // A missing folder gives an empty result rather than throwing.
            Assert.Empty(root.Join("none").SearchFiles("*"));

            // Deleting a non-empty folder throws IOException, so the file goes first.
            Assert.Throws<IOException>(() => dir.Delete());
            file.Delete();
            dir.Delete();
            Assert.False(dir.IsExist());
        }

        [Fact]
        public void LogsGoToTheirFiles()
        {
            // FileLog replaces Console.Out, so the original is restored in finally to keep later
            // tests printing normally.
            var original = Console.Out;
            var fileLog = new FileLog();
            var name = "test-" + Guid.NewGuid().ToString("N") + ".log";
            try {
                fileLog.Open(name);
                Console.WriteLine("file log line");
            } finally {
                fileLog.Close();
                Console.SetOut(original);
            }
            var logFile = OddishPath.ExeDir().Join(name);
            var logged = File.ReadAllText(logFile.ToString());
            logFile.Delete();
            // Each line is prefixed with an HH:mm:ss.fff time.
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d file log line", logged);

            // LogToFile writes into the working directory, so the test moves to a fresh folder
            // where exactly one log can be found.
            Directory.SetCurrentDirectory(TestDir.Create());
            // Printed before Start, this line is absent from the file.
            LogToFile.Print("before start");
            LogToFile.Start();
            LogToFile.Print("packed {0}", "app.exe");
            LogToFile.ShutDown();
            var packerLog = Directory.GetFiles(".", "packer-*.log.txt").Single();
            // Lines are formatted with their arguments and prefixed with [Signature]:.
            Assert.Equal("[Signature]:packed app.exe" + Environment.NewLine, File.ReadAllText(packerLog));
        }
    }
}
