/*
 * Checks RobotControl against a local HTTP listener that gives one fixed answer to every request
 * and counts the requests, so each assertion can tell how many robots.txt downloads a call made.
 * The cases cover record choice and rule precedence, caching by timeout, status codes and content
 * types, the user agent token rule and robots META tags, and several exceptions are serialized and
 * read back.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RobotRules.Tests
{
    public class RobotControlTests
    {
        private const string ROBOTS = "# rules\n"
            + "User-agent: *\n"
            + "Disallow: /private\n"
            + "\n"
            + "user-agent: OtherBot\n"
            + "USER-AGENT: testbot # the token, in another case\n"
            + "Crawl-delay: 5\n"
            + "Disallow: /\n"
            + "Allow: /public\n"
            + "Disallow: /public/*.pdf$\n"
            + "Disallow: /tie\n"
            + "Allow: /tie\n";

        [Fact]
        public void IsAllowedFollowsTheTokenRecordElseTheStarRecord()
        {
            // The media type is compared without regard to case and the charset parameter is
            // ignored, so this answer is accepted.
            using ( var server = new RobotsServer( 200, "Text/Plain; charset=utf-8", ROBOTS ) )
            using ( var token = new RobotControl( "TestBot", TimeSpan.Zero ) )
            using ( var other = new RobotControl( "SomeBot", TimeSpan.Zero ) )
            {
                Assert.False( token.IsAllowed( server.Page( "other" ) ) );
                // Allow /public (7 characters) outranks Disallow / (1 character), so the longer
                // match allows the page.
                Assert.True( token.IsAllowed( server.Page( "public/page" ) ) );
                Assert.False( token.IsAllowed( server.Page( "public/a/doc.pdf" ) ) );
                // The query follows .pdf, so the $ anchor fails and Allow /public decides.
                Assert.True( token.IsAllowed( server.Page( "public/doc.pdf?view=1" ) ) );
                // Disallow /tie and Allow /tie have equal length, and the tie goes to Allow.
                Assert.True( token.IsAllowed( server.Page( "tie/page" ) ) );
                Assert.True( token.IsAllowed( server.Page( "robots.txt" ) ) );

                // SomeBot has no record of its own, so the star record's Disallow /private
                // applies.
                Assert.False( other.IsAllowed( server.Page( "private/page" ) ) );
                Assert.True( other.IsAllowed( server.Page( "other" ) ) );
                // A zero timeout caches nothing, so every check except the one of robots.txt
                // itself downloads: five for TestBot and two for SomeBot.
                Assert.Equal( 7, server.Requests );
            }
        }

        [Fact]
        public void CachedFileIsDownloadedAgainOnlyAfterItsTimeout()
        {
            using ( var server = new RobotsServer( 200, "text/plain", ROBOTS ) )
            {
                using ( var cached = new RobotControl( "TestBot", TimeSpan.FromSeconds( 1 ) ) )
                {
                    // Later than one timeout after construction, the file is still cached once added.
                    Thread.Sleep( 1500 );
                    cached.IsAllowed( server.Page( "a" ) );
                    cached.IsAllowed( server.Page( "b" ) );
                    // The second page reuses the file cached by the first.
                    Assert.Equal( 1, server.Requests );

                    Thread.Sleep( 1500 );
                    cached.IsAllowed( server.Page( "a" ) );
                    // 1.5 seconds after it was added, the file has outlived its 1 second timeout
                    // and is fetched again.
                    Assert.Equal( 2, server.Requests );
                }

                using ( var uncached = new RobotControl( "TestBot", TimeSpan.Zero ) )
                {
                    uncached.IsAllowed( server.Page( "a" ) );
                    uncached.IsAllowed( server.Page( "b" ) );
                    Assert.Equal( 4, server.Requests );
                }
            }
        }

        [Fact]
        public void DownloadResultsOtherThanATextFile()
        {
            using ( var control = new RobotControl( "TestBot", TimeSpan.Zero ) )
            {
                using ( var html = new RobotsServer( 200, "text/html", "<html></html>" ) )
                {
                    // A 200 answer that is not text/plain throws, carrying the received content
                    // type.
                    var wrongType = Assert.Throws<ContentTypeException>( () => control.IsAllowed( html.Page( "a" ) ) );
                    Assert.Equal( "text/html", wrongType.ContentType );
                    Assert.Equal( "text/html", RoundTrip( wrongType ).ContentType );
                }

                using ( var notFound = new RobotsServer( 404, "text/plain", "" ) )
                    Assert.True( control.IsAllowed( notFound.Page( "a" ) ) );

                using ( var forbidden = new RobotsServer( 403, "text/plain", "" ) )
                    Assert.False( control.IsAllowed( forbidden.Page( "a" ) ) );

                using ( var failing = new RobotsServer( 503, "text/plain", "" ) )
                {
                    // 503 is neither a 4xx nor a success, so the download counts as failed.
                    var unavailable = Assert.Throws<DownloadFailedException>( () => control.IsAllowed( failing.Page( "a" ) ) );
                    Assert.Equal( unavailable.Address, RoundTrip( unavailable ).Address );
                }

                // Nothing listens on the port just freed, so the connection fails; the wrapping
                // error keeps the cause as its inner exception and names the robots.txt address.
                var closed = new Uri( "http://127.0.0.1:" + RobotsServer.FreePort() + "/page" );
                var error = Assert.Throws<DownloadFailedException>( () => control.IsAllowed( closed ) );
                Assert.Contains( closed.GetLeftPart( UriPartial.Authority ) + "/robots.txt", error.Message );
                Assert.NotNull( error.InnerException );
            }
        }

        /// <summary>
        /// Serializes an exception and reads it back, as when it crosses a process boundary.
        /// </summary>
        private static T RoundTrip<T>( T error )
        {
            // The stream is rewound before reading, so the returned copy holds only what the
            // serializer wrote.
            var serializer = new DataContractSerializer( typeof( T ) );
            var stream = new MemoryStream();
            serializer.WriteObject( stream, error );
            stream.Position = 0;
            return (T)serializer.ReadObject( stream );
        }

        [Fact]
        public void InvalidTokenIsRejected()
        {
            // null and the empty string fail the emptiness check; the space and the tab are at or
            // below ' ', and / is a token special.
            foreach ( var userAgent in new[] { null, "", "Test Bot", "TestBot/1.0", "Bot\t" } )
            {
                var error = Assert.Throws<InvalidUserAgentException>( () => new RobotControl( userAgent, TimeSpan.Zero ) );
                // For null, the message ends with the newline alone, since concatenating null adds
                // nothing.
                Assert.EndsWith( Environment.NewLine + userAgent, error.Message );
                Assert.Equal( userAgent, RoundTrip( error ).UserAgent );
            }
        }

        [Fact]
        public void GetStrategyReadsRobotsAndTokenMetaTags()
        {
            using ( var control = new RobotControl( "TestBot", TimeSpan.Zero ) )
            {
                var none = control.GetStrategy( "<html><head><title>t</title></head><body></body></html>" );
                Assert.True( none.CanIndex && none.CanFollow );

                // Attribute names and the name value match regardless of case and order; archive
                // is not a directive read here, so only CanIndex changes.
                var robots = control.GetStrategy( "<META content=\"NoIndex, archive\" NAME=\"Robots\">" );
                Assert.False( robots.CanIndex );
                Assert.True( robots.CanFollow );

                // The testbot tag matches the token regardless of case, while the otherbot tag is
                // skipped, so its noindex has no effect.
                var token = control.GetStrategy( "<meta name='testbot' content='nofollow' /><meta name=\"otherbot\" content=\"noindex\">" );
                Assert.True( token.CanIndex );
                Assert.False( token.CanFollow );

                var both = control.GetStrategy( "<meta name=\"robots\" content=\"none\">" );
                Assert.False( both.CanIndex || both.CanFollow );

                Assert.Throws<HtmlMetaParseException>( () => control.GetStrategy( "<meta name=\"robots\">" ) );
                // With no closing > the tag pattern runs to the end of the text, and the missing >
                // throws.
                Assert.Throws<HtmlMetaParseException>( () => control.GetStrategy( "<meta name=\"robots\" content=\"noindex\"" ) );
                Assert.Throws<ArgumentNullException>( () => control.GetStrategy( null ) );
            }
        }

        /// <summary>
        /// Serves one answer for every request on a free loopback port and counts the requests.
        /// </summary>
        private sealed class RobotsServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Uri _address = new Uri( "http://127.0.0.1:" + FreePort() + "/" );
            private int _requests;

            public RobotsServer( int status, string contentType, string body )
            {
                _listener.Prefixes.Add( _address.ToString() );
                _listener.Start();
                // The loop runs on a background task; GetContext throws once the listener is
                // closed, which ends it.
                Task.Run( () =>
                {
                    while ( _listener.IsListening )
                    {
                        HttpListenerContext context;
                        try { context = _listener.GetContext(); }
                        catch ( Exception ) { return; }

                        // The count is written on the background task and read on the test thread,
                        // hence the atomic increment.
                        Interlocked.Increment( ref _requests );
                        var bytes = Encoding.UTF8.GetBytes( body );
                        context.Response.StatusCode = status;
                        context.Response.ContentType = contentType;
                        context.Response.OutputStream.Write( bytes, 0, bytes.Length );
                        context.Response.Close();
                    }
                } );
            }

            public int Requests => _requests;

            public Uri Page( string path ) => new Uri( _address, path );

            /// <summary>
            /// Binding port 0 lets the system pick a free port, and stopping the probe releases it
            /// for the caller.
            /// </summary>
            public static int FreePort()
            {
                var probe = new TcpListener( IPAddress.Loopback, 0 );
                probe.Start();
                var port = ( (IPEndPoint)probe.LocalEndpoint ).Port;
                probe.Stop();
                return port;
            }

            public void Dispose() => _listener.Close();
        }
    }
}
