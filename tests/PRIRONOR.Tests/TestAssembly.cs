using Xunit;

// The WinForms tests share Mono's one X11 driver, and the loopback servers of the others want free
// threads: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
