using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// All tests share one database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELNEVEL.NAVIS.NavisDb.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// The data folder is read once per process, so a fresh one is set before the first context.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            string dir = Path.Combine(Path.GetTempPath(), "navisdb-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY", dir);
        }
    }
}
