using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RobotRules.Cache;

namespace RobotRules
{
    /// <summary>
    /// Evaluates robot rules for one user agent: the robots.txt of a site for its page addresses,
    /// and the robots META tags of a page.
    /// </summary>
    public sealed class RobotControl : IDisposable
    {
        #region Member Variables

        private const string ROBOTS_PATH = "/robots.txt";
        private const string TOKEN_SPECIALS = "()<>@,;:\\\"/[]?={}";

        /// <summary>
        /// Stands for the file of a site that answers 401 or 403: the whole site is disallowed.
        /// </summary>
        private static readonly string[] DISALLOW_ALL = { "User-agent: *", "Disallow: /" };

        private readonly string _userAgent;
        private readonly ICache _cache;
        private readonly HttpClient _httpClient;

        #endregion

        #region Construction

        /// <summary>
        /// Creates the rules of one crawler.
        /// </summary>
        /// <param name="userAgent">
        /// The crawler's product token, as HTTP/1.0 defines a token.
        /// </param>
        /// <param name="cacheTimeout">
        /// How long a downloaded robots.txt is kept; zero or less keeps none.
        /// </param>
        public RobotControl( string userAgent, TimeSpan cacheTimeout )
        {
            if ( string.IsNullOrEmpty( userAgent ) || userAgent.Any( c => c <= ' ' || c >= 127 || TOKEN_SPECIALS.IndexOf( c ) >= 0 ) )
                throw new InvalidUserAgentException( userAgent );

            _userAgent = userAgent;
            _cache = cacheTimeout > TimeSpan.Zero ? new MemoryCache( cacheTimeout ) : new NoCache();
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation( "User-Agent", userAgent );
        }

        #endregion

        #region Robots.txt

        /// <summary>
        /// Whether the user agent may fetch a page, by the robots.txt of its site.
        /// </summary>
        /// <param name="address">
        /// The address of the page.
        /// </param>
        public bool IsAllowed( Uri address )
        {
            if ( address == null ) throw new ArgumentNullException( "address" );

            if ( address.AbsolutePath == ROBOTS_PATH )
                return true;

            var robotsAddress = new Uri( address.GetLeftPart( UriPartial.Authority ) + ROBOTS_PATH );
            var lines = _cache.GetFile( robotsAddress );

            if ( lines == null || lines.Length == 0 )
            {
                lines = Download( robotsAddress );

                if ( lines.Length > 0 )
                    _cache.Add( robotsAddress, lines );
            }

            // The longest matching rule path decides; on a tie Allow wins.
            var path = address.PathAndQuery;
            var decisive = GetRules( lines )
                .Where( rule => Matches( rule.Path, path ) )
                .OrderByDescending( rule => rule.Path.Length )
                .ThenByDescending( rule => rule.Allow )
                .FirstOrDefault();

            return decisive.Path == null || decisive.Allow;
        }

        /// <summary>
        /// Downloads the lines of a robots.txt file; a 4xx other than 401 and 403 gives no lines.
        /// </summary>
        private string[] Download( Uri robotsAddress )
        {
            try
            {
                using ( var response = _httpClient.GetAsync( robotsAddress ).GetAwaiter().GetResult() )
                {
                    if ( response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden )
                        return DISALLOW_ALL;

                    var status = (int)response.StatusCode;

                    if ( status >= 400 && status < 500 )
                        return new string[0];

                    if ( !response.IsSuccessStatusCode )
                        throw new DownloadFailedException( robotsAddress );

                    var contentType = response.Content.Headers.ContentType;

                    if ( contentType == null || !string.Equals( contentType.MediaType, "text/plain", StringComparison.OrdinalIgnoreCase ) )
                        throw new ContentTypeException( contentType == null ? null : contentType.ToString() );

                    var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                    return body.Split( new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None );
                }
            }
            catch ( Exception e ) when ( e is HttpRequestException || e is TaskCanceledException )
            {
                throw new DownloadFailedException( robotsAddress, e );
            }
        }

        /// <summary>
        /// The Allow and Disallow rules of the records for the user agent, else of the "*" records.
        /// </summary>
        private List<(string Path, bool Allow)> GetRules( string[] lines )
        {
            var tokenRules = new List<(string Path, bool Allow)>();
            var anyRules = new List<(string Path, bool Allow)>();
            bool hasTokenRecord = false, forToken = false, forAny = false, inRules = false;

            foreach ( var line in lines )
            {
                var comment = line.IndexOf( '#' );
                var text = comment >= 0 ? line.Substring( 0, comment ) : line;
                var colon = text.IndexOf( ':' );

                if ( colon < 0 )
                    continue;

                var field = text.Substring( 0, colon ).Trim().ToLowerInvariant();
                var value = text.Substring( colon + 1 ).Trim();

                if ( field == "user-agent" )
                {
                    // A User-agent line after rules starts the next record.
                    if ( inRules )
                        forToken = forAny = inRules = false;

                    forToken |= string.Equals( value, _userAgent, StringComparison.OrdinalIgnoreCase );
                    forAny |= value == "*";
                    hasTokenRecord |= forToken;
                }
                else if ( field == "allow" || field == "disallow" )
                {
                    inRules = true;

                    // An empty path matches nothing.
                    if ( value.Length == 0 )
                        continue;

                    if ( forToken )
                        tokenRules.Add( ( value, field == "allow" ) );

                    if ( forAny )
                        anyRules.Add( ( value, field == "allow" ) );
                }
            }

            return hasTokenRecord ? tokenRules : anyRules;
        }

        /// <summary>
        /// Whether a path and query start with a rule path, where "*" stands for any run of
        /// characters and a final "$" anchors the end.
        /// </summary>
        private static bool Matches( string rulePath, string path )
        {
            var anchored = rulePath.EndsWith( "$" );
            var pattern = Regex.Escape( anchored ? rulePath.Substring( 0, rulePath.Length - 1 ) : rulePath ).Replace( @"\*", ".*" );

            return Regex.IsMatch( path, "^" + pattern + ( anchored ? "$" : "" ) );
        }

        #endregion

        #region META tags

        /// <summary>
        /// Reads the robots META tags of a page, those named "robots" or after the user agent.
        /// </summary>
        /// <param name="html">
        /// The page's HTML.
        /// </param>
        public RobotControlStrategy GetStrategy( string html )
        {
            if ( html == null ) throw new ArgumentNullException( "html" );

            var strategy = new RobotControlStrategy();

            foreach ( Match tag in Regex.Matches( html, @"<meta\b[^>]*>?", RegexOptions.IgnoreCase ) )
            {
                if ( !tag.Value.EndsWith( ">" ) )
                    throw new HtmlMetaParseException( "A META tag has no closing '>'." );

                var attributes = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );

                foreach ( Match attribute in Regex.Matches( tag.Value, @"([\w-]+)\s*=\s*(?:""([^""]*)""|'([^']*)')" ) )
                    attributes[attribute.Groups[1].Value] = attribute.Groups[2].Success ? attribute.Groups[2].Value : attribute.Groups[3].Value;

                string name, content;

                if ( !attributes.TryGetValue( "name", out name ) ||
                     !( name.Equals( "robots", StringComparison.OrdinalIgnoreCase ) || name.Equals( _userAgent, StringComparison.OrdinalIgnoreCase ) ) )
                    continue;

                if ( !attributes.TryGetValue( "content", out content ) )
                    throw new HtmlMetaParseException( "The robots META tag has no content attribute." );

                foreach ( var directive in content.Split( ',' ).Select( d => d.Trim().ToLowerInvariant() ) )
                {
                    if ( directive == "noindex" || directive == "none" )
                        strategy.CanIndex = false;

                    if ( directive == "nofollow" || directive == "none" )
                        strategy.CanFollow = false;
                }
            }

            return strategy;
        }

        #endregion

        #region Implement IDisposable

        /// <summary>
        /// Disposes the cache and the HTTP client.
        /// </summary>
        public void Dispose()
        {
            _cache.Dispose();
            _httpClient.Dispose();
        }

        #endregion
    }
}
