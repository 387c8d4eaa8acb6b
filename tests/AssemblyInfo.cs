// Job tests share the started site and its databases, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
