using Xunit;

// The tests share the process's configuration and |DataDirectory|: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
