using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARRITIX.Tests
{
    /// <summary>
    /// Runs before any test: the database and the image cache live under a fresh HOME.
    /// </summary>
    public static class TestEnvironment
    {
        public static string Home { get; private set; }

        [ModuleInitializer]
        public static void Initialize()
        {
            Home = Path.Combine(Path.GetTempPath(), "garritix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
        }
    }
}
