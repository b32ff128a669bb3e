extern alias server;

using System.Net;
using System.Net.Sockets;
using JalsaLor.Maui.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Xunit;
using server::JalsaLor.Server;

namespace JalsaLor.Tests
{
    /// <summary>
    /// The server replacement on a free loopback port, the device stand-ins in a fresh folder, and the app's settings pointed at them
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        private WebApplication _app;

        public Store Store { get; private set; }

        public string Url { get; private set; }

        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "jalsalor-tests-" + Guid.NewGuid().ToString("N"));

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string url = "http://127.0.0.1:" + port;
            _app = ServerHost.Create(url);
            // The Store is taken from the built host's services before it starts, so tests share
            // the server's own instance.
            Store = _app.Services.GetRequiredService<Store>();
            await _app.StartAsync();

            DeviceStandIn.Install(DataFolder);
            // The app's base URL is the host address with the Mobile path appended.
            Url = url + "/Mobile/";
            JalsaLor.Common.Common.Settings.InitSettings(Url);
        }

        public async Task DisposeAsync()
        {
            await _app.StopAsync();
            Directory.Delete(DataFolder, true);
        }

        /// <summary>
        /// A started app's Info for a seeded member, as a later start finds it from the stored secrets
        /// </summary>
        public async Task<Info> SignedIn(int memId, string token)
        {
            await Info.SetAppSecrets(Info.AppSecrets.AppStatusNormal, memId, new DateTime(2030, 1, 1), token);
            var info = new Info();
            Info.MemberData data = await info.Get();
            // Get reports failure through ErrorMessage; an empty message means the member data
            // loaded.
            Assert.Equal(string.Empty, data.ErrorMessage);
            return info;
        }

        public static async Task WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about five seconds in all, then checks once more so
            // a condition that never holds fails as an assertion.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(condition());
        }
    }

    /// <summary>
    /// Ties the "Server" name used by the test classes to a single ServerFixture for the whole
    /// collection.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
