global using Xunit;

// The app, Xamarin.Forms and the sites stand-in are process-wide; tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
