/*
 * Caches string-array contents per URI in a named System.Runtime.Caching store, keyed by the URI's
 * AbsoluteUri, with each value stamped with the UTC time it was written. Add and Update both
 * require a non-null URI and non-empty content, and both set an absolute expiry of now plus the
 * configured timeout. GetFile, GetDate and Exists treat an expired entry as absent. Clear empties
 * the store and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace RobotRules.Cache
{
    internal class MemoryCache : ICache
    {
        #region Member Variables

        private bool _disposed;
        /// <summary>
        /// How long each entry is kept after it is added or updated.
        /// </summary>
        private readonly TimeSpan _cacheTimeout;
        /// <summary>
        /// Fully qualified because this class's own name hides the library type; each instance owns
        /// one store, released by Dispose.
        /// </summary>
        private readonly System.Runtime.Caching.MemoryCache _memoryCache;

        #endregion

        #region Properties

        /// <summary>
        /// Stored boxed as object in the cache, so GetFile and GetDate unbox it with a cast; Date
        /// records when the content was written, not when it expires.
        /// </summary>
        private struct MemoryCacheValue
        {
            public string[] Value { get; private set; }

            public DateTime Date { get; private set; }

            public MemoryCacheValue( string[] value )
                : this()
            {
                Value = value;
                // Taken in UTC, so GetDate reports the write time of the last Add or Update
                // independent of the local time zone.
                Date = DateTime.UtcNow;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Keeps each entry for a day, the longest a robots.txt file is usually cached.
        /// </summary>
        public MemoryCache()
            : this( TimeSpan.FromDays( 1 ) ) { }

        /// <summary>
        /// A timeout of one hour means each entry expires one hour after it was added or updated.
        /// </summary>
        public MemoryCache( TimeSpan cacheTimeout )
        {
            _memoryCache = new System.Runtime.Caching.MemoryCache( "RobotRules" );
            _cacheTimeout = cacheTimeout;
        }

        #endregion

        #region Cache Implementations

        public void Add( Uri url, string[] content )
        {
            if ( url == null ) throw new ArgumentNullException( "url cannot be null" );
            if ( !( content != null && content.Length > 0 ) ) throw new ArgumentException( "content cannot be null or empty" );

            // The library's Add leaves an existing entry untouched, keeping its content and
            // expiry, and its false result is discarded here; Update is the way to replace an
            // entry.
            _memoryCache.Add( url.AbsoluteUri, new MemoryCacheValue( content ), DateTimeOffset.Now.Add( _cacheTimeout ) );
        }

        public void Delete( Uri url )
        {
            if ( url == null ) throw new ArgumentNullException( "url cannot be null" );

            _memoryCache.Remove( url.AbsoluteUri );
        }

        public DateTime? GetDate( Uri url )
        {
            if ( url == null ) throw new ArgumentNullException( "url cannot be null" );

            // Entries past their expiry are returned as null, so an expired URI reads the same as
            // one never added.
            var value = _memoryCache.Get( url.AbsoluteUri );

            if ( value != null )
            {
                return ( (MemoryCacheValue)value ).Date;
            }

            return null;
        }

        public void Update( Uri url, string[] content )
        {
            if ( url == null ) throw new ArgumentNullException( "url cannot be null" );
            if ( !( content != null && content.Length > 0 ) ) throw new ArgumentException( "content cannot be null or empty" );

            // Set inserts or replaces and restarts the expiry: with a one-hour timeout, an entry
            // added at t and updated at t plus 30 minutes now expires at t plus 90 minutes.
            _memoryCache.Set( url.AbsoluteUri, new MemoryCacheValue( content ), new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.Add( _cacheTimeout ) } );
        }

        public bool Exists( Uri url )
        {
            if ( url == null ) throw new ArgumentNullException( "url cannot be null" );

            // True only for an entry that is present and unexpired under the same AbsoluteUri key
            // that Add and Update use.
            return _memoryCache.Contains( url.AbsoluteUri );
        }

        public string[] GetFile( Uri url )
        {
            if ( url == null ) throw new ArgumentNullException( "url cannot be null" );

            var value = _memoryCache.Get( url.AbsoluteUri );

            if ( value != null )
            {
                return ( (MemoryCacheValue)value ).Value;
            }

            return null;
        }

        public void Clear()
        {
            // ReSharper disable InconsistentlySynchronizedField

            lock ( this )
            {
                // Keys are copied to a list first, so entries are removed after enumeration has
                // finished rather than during it.
                var items = _memoryCache.Select( kvp => kvp.Key ).ToList();

                foreach ( var cacheItem in items )
                    _memoryCache.Remove( cacheItem );
            }

            // ReSharper restore InconsistentlySynchronizedField
        }

        #endregion

        #region Implement IDisposable

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose( bool dispose )
        {
            // The flag makes a repeated Dispose call do nothing; a call with false leaves the
            // store alone.
            if ( dispose && !_disposed )
            {
                _disposed = true;
                _memoryCache.Dispose();
            }
        }

        #endregion
    }
}
