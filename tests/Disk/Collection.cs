using Xunit;

namespace ElriBex.Tests.Disk
{
    /// <summary>
    /// The disk tests share the application-data folder, Mono's registry and the open forms, and
    /// WebDAVConnection keeps one certificate policy per host name for the whole process: they run
    /// one after another, and apart from other test collections.
    /// </summary>
    [CollectionDefinition("Disk application data", DisableParallelization = true)]
    public class DiskCollection
    {
    }
}
