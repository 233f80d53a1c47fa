// Issue 7: task instructions (InstructionsDetail, ScreeningDetail), attachments, links, the health-screening map and the variants
// (jobs 10-13, 27-32, 35), driven on the phone against the in-process Server.
using System;
using System.Linq;
using VirtualTracker.Helpers;
using VirtualTracker.Tests.Infrastructure;
using VirtualTracker.Views;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace VirtualTracker.Tests.Instructions
{
    [Collection("App")]
    public class InstructionsTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture server;
        private readonly AppDriver app;
        private readonly ITestOutputHelper output;

        public InstructionsTests(ServerFixture server, ITestOutputHelper output)
        {
            this.server = server;
            this.output = output;
            app = new AppDriver(server);
        }

        public void Dispose() => app.Dispose();

        private string OpenTask(string taskName)
        {
            app.Store("logincount", "1");
            app.Launch();
            app.Tap("Sign in");
            return app.Tap(taskName);
        }

        [Fact]
        public void Scratch()
        {
            OpenTask("Review Offer Letter");
            output.WriteLine(app.Do(() => Shell.Current.Navigation.PushAsync(new InstructionsDetail())));
        }
    }
}
