using Xunit;

// The tests share one Mono WinForms and one profile per class; Mono's WinForms is not safe to drive from
// several test threads at once, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
