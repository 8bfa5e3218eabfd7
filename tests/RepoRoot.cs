using System;
using System.IO;

namespace Tests
{
    static class RepoRoot
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        // The folder of that name in the repository that holds the test's build.
        public static string Find(string name)
        {
            for (DirectoryInfo d = new DirectoryInfo(Bin); d != null; d = d.Parent)
            {
                if (Directory.Exists(Path.Combine(d.FullName, name)))
                {
                    return Path.Combine(d.FullName, name);
                }
            }
            throw new DirectoryNotFoundException(name);
        }
    }
}
