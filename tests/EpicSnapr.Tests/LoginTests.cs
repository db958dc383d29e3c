using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ImageHost;
using Lantavel.EpicSnapr.Backend;
using Lantavel.EpicSnapr.Properties;
using Xunit;

namespace Lantavel.EpicSnapr.Tests
{
    /// <summary>
    /// Logging in through EpicImageHost, with the stand-in image host behind the proxy setting.
    /// </summary>
    public class LoginTests
    {
        private static bool LoginThroughProxy(int port, string username, string password)
        {
            // Under Mono, WebRequest.GetSystemWebProxy() reads http_proxy at each call.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);

            // As SaveSettings stores them from the options window.
            Settings.Default.Username = username;
            Settings.Default.Password = password;

            return new EpicImageHost().Login();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void LoginAnswersWhetherTheHostOpenedASession()
        {
            var port = FreePort();
            new ImageHostServer(port, new Dictionary<string, string> { { "alice", "p&ss w=rd" } });

            Assert.True(LoginThroughProxy(port, "alice", "p&ss w=rd"));
            // What the settings file is written from is the encrypted password, never the plain one.
            Assert.DoesNotContain("p&ss", (string)Settings.Default["Password"]);
            Assert.False(LoginThroughProxy(port, "alice", "p&ss"));
        }

        [Fact]
        public void LoginIsRefusedWhenNoHostAnswers()
        {
            Assert.False(LoginThroughProxy(FreePort(), "alice", "p&ss w=rd"));
        }
    }
}
