using Xunit;

// The program's windows share one display connection, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
