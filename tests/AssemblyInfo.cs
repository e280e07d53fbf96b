using Xunit;

// Unity singletons are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
