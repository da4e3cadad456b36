using Xunit;

// The engine stand-in's state (objects, frame loop, PlayerPrefs) is process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
