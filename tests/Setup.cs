using Xunit;

// The stand-in's frame loop and the game's singletons are global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
