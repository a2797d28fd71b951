using Xunit;

// The app, its Xamarin.Forms platform and the stand-in device are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
