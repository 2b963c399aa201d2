using Xunit;

// Mono's runtime is not robust against tests that start processes and load plug-in assemblies
// at the same time; the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
