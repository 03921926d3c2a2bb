using Xunit;

// The engine keeps static state (configuration, localisation, the sequence folder list).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
