// Forms in parallel tests crash or hang under Mono (font lookup is not thread-safe).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
