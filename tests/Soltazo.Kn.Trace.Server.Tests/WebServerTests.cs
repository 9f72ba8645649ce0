/*
 * Checks that SimpleWebServer answers 500 when its GetContent handler throws, and keeps serving
 * afterwards.
 */
using System;
using System.Net;
using Soltazo.Kn.Trace.Server.WebServer;
using Xunit;

namespace Soltazo.Kn.Trace.Server.Tests
{
    public class WebServerTests
    {
        [Fact]
        public void AThrowingHandlerAnswers500AndTheServerGoesOn()
        {
            int port = ServerRun.FreePort();
            SimpleWebServer server = new SimpleWebServer(port);
            // This handler throws on every request.
            server.GetContent += (s, e) => { throw new InvalidOperationException("no content"); };
            server.Start();

            // The request is sent twice. The second one gets a 500 only if the server survived the
            // first exception.
            for (int i = 0; i < 2; i++)
            {
                WebException ex = Assert.Throws<WebException>(() => new WebClient().DownloadString("http://127.0.0.1:" + port + "/a/b"));
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)ex.Response).StatusCode);
                // the socket is closed after each answer, so the client must not keep it for the next
                Assert.Equal("close", ex.Response.Headers["Connection"]);
            }
        }
    }
}
