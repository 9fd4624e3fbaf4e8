using System;
using System.IO;
using System.Runtime.CompilerServices;
using VkServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARRITIX.Tests
{
    /// <summary>
    /// Runs before any test: the database and the image cache live under a fresh HOME, and one
    /// VK/Last.fm stand-in server serves the whole process (WebClient reads its addresses once).
    /// </summary>
    public static class TestEnvironment
    {
        public static string Home { get; private set; }

        public static VkStandInServer Server { get; private set; }

        [ModuleInitializer]
        public static void Initialize()
        {
            Home = Path.Combine(Path.GetTempPath(), "garritix-tests-" + Guid.NewGuid().ToString("N"));
            // The app's personal folder (SpecialFolder.Personal) is $HOME/Documents here.
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Server = VkStandInServer.Start();
            Server.SetEnvironment();
        }
    }
}
