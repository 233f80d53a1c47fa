using VirtualTracker.Droid;
using Xamarin.Forms;

// Sign-out reaches ClearCookies through DependencyService.Get<IClearCookies>().
[assembly: Dependency(typeof(ClearCookies))]
