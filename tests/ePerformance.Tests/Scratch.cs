using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alririo.Empowering.ePerformance.Tests
{
    /// <summary>
    /// The scratch folders that README's test command points TMPDIR, XDG_CACHE_HOME and
    /// XDG_DATA_HOME at, filled and emptied by the tests.
    /// </summary>
    static class Scratch
    {
        public static string Cache(string kind)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("XDG_CACHE_HOME"), "wininet", kind);
        }

        public static string TrashFiles
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Trash", "files"); }
        }

        public static void Write(string folder, string name, int bytes)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, name), new byte[bytes]);
        }

        public static void Clear(string folder)
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Waits up to the given seconds for a condition that worker threads or posted messages
        /// make true, handling this thread's window messages meanwhile.
        /// </summary>
        public static bool Eventually(Func<bool> condition, int seconds = 5)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
