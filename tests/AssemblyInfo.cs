using Xunit;

// The host stand-in's registrations and the plug-ins' dependency bags are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
