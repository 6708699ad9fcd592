using Xunit;

// The tests share process-wide state the product keeps (LogManager's configuration, the current farm file,
// ASP.NET application domains): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
