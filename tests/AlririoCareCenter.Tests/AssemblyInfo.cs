using System.Threading;
using Xunit;

// Mono's runtime is not robust against tests that start processes and load plug-in assemblies
// at the same time; the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace AlririoCareCenter.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// The parts under test park pool threads in blocking pipe and timer waits that outlive a test;
        /// Mono adds pool threads slowly, so later tests' pipe and socket callbacks would wait for one.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            ThreadPool.SetMinThreads(64, 64);
        }
    }
}
