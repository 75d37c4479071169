/*
 * Exercises both cache kinds: each rejects bad arguments, and MemoryCache keeps the first Add,
 * replaces on Update, removes on Delete and Clear, and expires an entry one timeout after adding
 * it.
 */
using System;
using System.Threading;
using RobotRules.Cache;
using Xunit;

namespace RobotRules.Tests
{
    public class CacheTests
    {
        private static readonly Uri Url = new Uri( "http://example.test/robots.txt" );

        [Fact]
        public void BadArgumentsThrowInsteadOfEndingTheProcess()
        {
            ICache[] caches = { new MemoryCache( TimeSpan.FromMinutes( 1 ) ), new NoCache() };

            foreach ( var cache in caches )
            {
                Assert.Throws<ArgumentNullException>( () => cache.Exists( null ) );
                Assert.Throws<ArgumentNullException>( () => cache.Add( null, new[] { "a" } ) );
                // An empty content array is refused on Add.
                Assert.Throws<ArgumentException>( () => cache.Add( Url, new string[0] ) );
                // Assert.Throws matches the exact type, so Update with null content must throw
                // ArgumentException itself, not its ArgumentNullException subclass.
                Assert.Throws<ArgumentException>( () => cache.Update( Url, null ) );
                cache.Dispose();
            }
        }

        [Fact]
        public void MemoryCacheAddKeepsUpdateReplacesDeleteAndClearRemove()
        {
            using ( var cache = new MemoryCache( TimeSpan.FromMinutes( 1 ) ) )
            {
                var other = new Uri( "http://other.test/robots.txt" );
                cache.Add( Url, new[] { "first" } );
                var added = cache.GetDate( Url ).Value;
                // Add on an address already cached leaves the first lines in place.
                cache.Add( Url, new[] { "second" } );
                Assert.Equal( new[] { "first" }, cache.GetFile( Url ) );

                // The pause lets Update record a time later than the one from Add; without it the
                // two times could be equal and the comparison below could fail.
                Thread.Sleep( 20 );
                cache.Update( Url, new[] { "third" } );
                Assert.Equal( new[] { "third" }, cache.GetFile( Url ) );
                Assert.True( cache.GetDate( Url ).Value > added );

                cache.Add( other, new[] { "other" } );
                cache.Delete( Url );
                Assert.False( cache.Exists( Url ) );
                Assert.True( cache.Exists( other ) );
                cache.Clear();
                Assert.False( cache.Exists( other ) );
                Assert.Null( cache.GetFile( other ) );
            }

            // The parameterless constructor gives a cache that also stores and returns lines.
            using ( var defaultCache = new MemoryCache() )
            {
                defaultCache.Add( Url, new[] { "line" } );
                Assert.Equal( new[] { "line" }, defaultCache.GetFile( Url ) );
            }
        }

        [Fact]
        public void MemoryCacheEntryExpiresOneTimeoutAfterItWasAdded()
        {
            using ( var cache = new MemoryCache( TimeSpan.FromSeconds( 1 ) ) )
            {
                // Waiting past one timeout before adding shows that expiry counts from Add, not
                // from construction.
                Thread.Sleep( 1500 );
                cache.Add( Url, new[] { "line" } );
                Assert.True( cache.Exists( Url ) );
                Assert.Equal( new[] { "line" }, cache.GetFile( Url ) );

                // 1.5 seconds after adding, past the 1 second timeout, the entry is gone and has
                // no date.
                Thread.Sleep( 1500 );
                Assert.False( cache.Exists( Url ) );
                Assert.Null( cache.GetDate( Url ) );
            }
        }
    }
}
