using Xunit;

// The WinForms tests share Mono's one X connection, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
