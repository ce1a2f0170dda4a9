using System;
using System.IO;
using Xunit;

namespace Tests.Support
{
    /// <summary>
    /// The Tvsu tests run in this process and share its global state (registry, program data
    /// folder, singletons), so they run one after another in this collection, after the fixture
    /// has pointed that state at temporary folders.
    /// </summary>
    [CollectionDefinition("Tvsu")]
    public class TvsuCollection : ICollectionFixture<TvsuProcess>
    {
    }

    public class TvsuProcess
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "tvsu-process-" + Guid.NewGuid().ToString("N"));

        public TvsuProcess()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Dir, "programdata"));
            Environment.SetEnvironmentVariable("UNC_ROOT", Path.Combine(Dir, "unc"));
            Environment.SetEnvironmentVariable("SHUTDOWN_LOG", Path.Combine(Dir, "shutdown.log"));
            Environment.SetEnvironmentVariable("WMI_STORE", Path.Combine(Dir, "wmi.txt"));
            Environment.SetEnvironmentVariable("DEVICES_FILE", Path.Combine(Dir, "devices"));
            Sandbox.StubsOnPath();
        }
    }
}
