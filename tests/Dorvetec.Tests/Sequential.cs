// The tests that start the trainer and the report converter as processes run one at a time with the
// rest: Mono's process start can abort the test host while other test threads run beside it.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
