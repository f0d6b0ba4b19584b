/*
 * An xUnit collection fixture: one GatewayServer is started when the fixture is created and closed
 * on Dispose, and it is shared by every test class that joins the "gateway" collection.
 */
using System;
using System.Configuration;
using System.IO;
using Gateway;
using Xunit;

namespace Jpk.Tests
{
    /// <summary>
    /// Runs the gateway stand-in in-process on the address the test App.config gives ApiBaseUrl.
    /// </summary>
    public sealed class GatewayFixture : IDisposable
    {
        private readonly GatewayServer server;

        public GatewayFixture()
        {
            var prefix = new Uri(ConfigurationManager.AppSettings["ApiBaseUrl"]).GetLeftPart(UriPartial.Authority) + "/";
            server = new GatewayServer(prefix, Path.Combine(TestFiles.BaseDirectory, "gateway-key.pfx"), GatewayServer.KeyPassword);
            server.Start();
        }

        public void Dispose() => server.Dispose();
    }

    [CollectionDefinition("gateway")]
    public class GatewayCollection : ICollectionFixture<GatewayFixture>
    {
    }
}
