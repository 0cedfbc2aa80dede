using Xunit;

// The tests share one set of stand-in devices and the library's static DeviceManager.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
