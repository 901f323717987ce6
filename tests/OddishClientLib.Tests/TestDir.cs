using System;
using System.IO;
using Xunit;

// Several tests change the working directory or Console.Out, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OddishClientLib.Tests
{
    static class TestDir
    {
        public static string Create()
        {
            var dir = Path.Combine(Path.GetTempPath(), "oddish-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
