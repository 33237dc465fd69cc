using Xunit;

// The engine stand-in's player loop is one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
