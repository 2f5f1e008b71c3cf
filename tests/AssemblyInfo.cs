// The stand-in stores and servers are process-wide, as the programs use them: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
