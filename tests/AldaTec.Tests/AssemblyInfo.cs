using Xunit;

// The tests run one at a time: under Mono, type loading on several threads while other tests create
// ASP.NET application domains or start PowerShell was seen crashing the test host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
